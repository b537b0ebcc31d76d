/*
 * Holds the options of an XML request and maps case-insensitive strings onto response-type and
 * testing-code enums, falling back to HTML and live for any unrecognised text.
 */
using System;
using Obvilix.Console.SDK;

namespace Obvilix.Console.Common {
  public struct SGarteLixXmlRequestSettings {
    public EUpdatesResponseType responseType;
    public EUpdatesTestingCode testingCode;
    public string emailAddressForErrors;
    public string languageOverride;

    /// <summary>
    /// Matching is case-insensitive, so "xml" and "XML" both select XML; a null value throws when
    /// ToLower is called.
    /// </summary>
    public void SetResponseType(string value) {
      if (value.ToLower().Equals(EUpdatesResponseType.XML.ToString().ToLower())) {
        responseType = EUpdatesResponseType.XML;
      } else {
        responseType = EUpdatesResponseType.HTML;
      }
    }

    public void SetTestingCode(string value) {
      if (value.ToLower().Equals(EUpdatesTestingCode.test.ToString().ToLower())) {
        testingCode = EUpdatesTestingCode.test;
      } else if (value.ToLower().Equals(EUpdatesTestingCode.devt.ToString().ToLower())) {
        testingCode = EUpdatesTestingCode.devt;
      } else {
        testingCode = EUpdatesTestingCode.live;
      }
    }
  }

}
