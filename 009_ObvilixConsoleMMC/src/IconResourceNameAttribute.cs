/*
 * Field attributes that tie a field to an icon in the assembly's resources. The base attribute
 * looks up the named resource each time Icon is read. The badged variant copies that icon into a
 * bitmap, draws each badge icon over it in order, and returns a new icon built from the result.
 */
using System;
using System.Drawing;
using Obvilix.Console.MMC.Properties;

namespace Obvilix.Console.MMC
{
    [AttributeUsage(AttributeTargets.Field)]
    class IconResourceNameAttribute : Attribute
    {
        string m_IconName;

        public virtual Icon Icon
        {
            get { return GetImage(m_IconName); }
        }

        public IconResourceNameAttribute(string iconName)
        {
            m_IconName = iconName;
        }

        protected Icon GetImage(string name)
        {
            // A missing resource yields null, and the cast throws if the object is not an Icon.
            return (Icon)Resources.ResourceManager.GetObject(name);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    class BadgedResourceIconAttribute : IconResourceNameAttribute
    {
        string[] m_Badges;

        public BadgedResourceIconAttribute(string iconName, params string[] badges)
            : base(iconName)
        {
            // A null badge array becomes empty, so the result is just a bitmap copy of the base
            // icon.
            m_Badges = badges ?? new string[0];
        }

        public override Icon Icon
        {
            get
            {
                Bitmap backgroundImage = base.Icon.ToBitmap();
                Bitmap overlayed = BadgeImage(backgroundImage);
                return Icon.FromHandle(overlayed.GetHicon());
            }
        }

        Bitmap BadgeImage(Bitmap source)
        {
            Bitmap target = new Bitmap(source.Width, source.Height);

            using (Graphics overlayingWriter = Graphics.FromImage(target))
            {
                overlayingWriter.DrawImage(source, 0, 0);

                foreach (string badge in m_Badges)
                {
                    // Every badge is drawn at the origin at its own size, so later badges cover
                    // earlier ones where they overlap.
                    using (Bitmap badgeImage = GetImage(badge).ToBitmap())
                        overlayingWriter.DrawImage(badgeImage, 0, 0);
                }
            }

            return target;
        }
    }
}
