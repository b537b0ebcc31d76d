/*
 * Loads a saved XML file of user-defined workstation groups and rebuilds it as a tree of
 * UserSerializedGroupData objects. The constructor loads the whole document under a static lock.
 * CreateTree walks the root element recursively, turning each group element into a child group
 * named by its name and id attributes. Each group's workstations come from GetWksListForGroup,
 * which searches the document by id.
 */
using Obvilix.Console.Common;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
namespace Obvilix.Console.MMC
{
  internal class UserGroupsXml
  {
    private XmlDocument m_doc;
    private string m_xmlFileName;
    /// <summary>
    /// Static, so loads from every instance are serialized; only the Load call is guarded.
    /// </summary>
    private static readonly object xmlFileLock = new object();
    private const string labelUDG = "udg";
    private Encoding enc = Encoding.Unicode;
    private const string verDescription = "Obvilix Core Console User Defined Groups version 1.0";
    private const string strVersion = "1.0";
    private const string encoding = "utf-16";
    private const string standalone = "yes";
    private const string tag_id = "id";
    private const string tag_group = "group";
    private const string tag_name = "name";
    private const string tag_managedWks = "wks";
    private const string tag_discoveredWks = "discoveredWks";
    private const string tag_guid = "guid";
    private const string tag_name_of_wks = "name";
    private const string tag_workgroup = "workgroup";
    private const string tag_ipAddress = "ipAddress";
    private Tracing m_tracer = new Tracing("CoreConsole", "CustomGroups");

    /// <summary>
    /// Same value as labelUDG.
    /// </summary>
    public static string RootElementName => "udg";

    private UserGroupsXml()
    {
    }

    public UserGroupsXml(string xmlFilename)
    {
      this.m_xmlFileName = xmlFilename;
      this.m_doc = new XmlDocument();
      lock (UserGroupsXml.xmlFileLock)
        this.m_doc.Load(this.m_xmlFileName);
    }

    public UserSerializedGroupData ConstructUserSerializedGroupDataObject()
    {
      // Empty placeholder root with no parent; the saved top-level groups become its children.
      UserSerializedGroupData rootNode = new UserSerializedGroupData("", "", null);
      this.CreateTree(rootNode);
      return rootNode;
    }

    public void CreateTree(UserSerializedGroupData rootNode)
    {
      if (this.m_doc == null)
        return;
      try
      {
        XmlElement documentElement = this.m_doc.DocumentElement;
        this.AddNode(this.m_doc.DocumentElement, rootNode);
      }
      catch (XmlException ex)
      {
        this.m_tracer.Error("Exception in CreateTree", ex);
        throw ex;
      }
      catch (Exception ex)
      {
        this.m_tracer.Error("Exception in CreateTree.", ex);
        throw ex;
      }
    }

    /// <summary>
    /// Only direct children named group become tree nodes, and other elements are ignored;
    /// recursion handles nested subgroups. A group element missing its name or id attribute throws
    /// NullReferenceException on .Value.
    /// </summary>
    private void AddNode(XmlNode inXmlNode, UserSerializedGroupData inTreeNode)
    {
      XmlNodeList childNodes = inXmlNode.ChildNodes;
      for (int i = 0; i <= childNodes.Count - 1; ++i)
      {
        XmlNode childNode = inXmlNode.ChildNodes[i];
        if (!(childNode.Name != "group"))
        {
          UserSerializedGroupData group = new UserSerializedGroupData(childNode.Attributes["name"].Value, childNode.Attributes["id"].Value, inTreeNode);
          foreach (WorkstationId wksListForGroup in this.GetWksListForGroup(childNode.Attributes["id"].Value))
          {
            SerializedWorkstationData workstation = new SerializedWorkstationData(wksListForGroup.ToString());
            group.AddWorkstation(workstation);
          }
          inTreeNode.AddGroup(group);
          this.AddNode(childNode, group);
        }
      }
    }

    /// <summary>
    /// Finds the first element anywhere whose id attribute equals groupId, then takes its direct
    /// wks children and the guid elements under its discoveredWks children. The text of each is
    /// read as a workstation id. An unknown id gives an empty list, and an unloaded document gives
    /// null.
    /// </summary>
    public List<WorkstationId> GetWksListForGroup(string groupId)
    {
      if (this.m_doc == null)
      {
        this.m_tracer.Error("Method GetWksListForGroup: xml document object hasn't been initialized.");
        return null;
      }
      List<WorkstationId> workstationIdList = new List<WorkstationId>();
      XmlNode xmlNode = this.m_doc.SelectSingleNode(string.Format("descendant-or-self::*[@{0}='{1}']", "id", groupId));
      if (xmlNode != null)
      {
        foreach (XmlNode selectNode in xmlNode.SelectNodes(string.Format("{0} | {1}/{2}", "wks", "discoveredWks", "guid")))
        {
          string innerText = selectNode.InnerText;
          workstationIdList.Add(new WorkstationId(innerText));
        }
      }
      return workstationIdList;
    }
  }
}
