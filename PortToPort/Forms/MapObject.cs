/*
 * Holds a map object's title, category and description for display, along with an icon chosen by a
 * numeric index from images embedded in the application. The constructor is the only place the
 * index is read; afterwards only the resulting image is kept.
 */
namespace PortToPort.Forms
{
    using System;
    using System.Windows.Media.Imaging;

    public class MapObject
    {
        public MapObject(int imgIndex, string title, string category, string description)
        {
            ObjTitle = title;
            ObjCategory = category;
            ObjDescription = description;

            // Only the listed indices load an image. Values 5, 10, negatives and anything above 12
            // match no case, so ObjImage stays null unless a caller sets it later.
            switch (imgIndex)
            {
                case 0:
                    // A relative pack URI of the form /Assembly;component/path resolves to a
                    // resource compiled into the named PortToPort assembly.
                    ObjImage = new BitmapImage(new Uri("/PortToPort;component/Resources/Images/24/MarInfoLLZ.png", UriKind.Relative));
                    break;
                case 1:
                    ObjImage = new BitmapImage(new Uri("/PortToPort;component/Resources/Images/24/MarInfoECA.png", UriKind.Relative));
                    break;
                case 2:
                    ObjImage = new BitmapImage(new Uri("/PortToPort;component/Resources/Images/24/MarInfoPiracy.png", UriKind.Relative));
                    break;
                case 3:
                    ObjImage = new BitmapImage(new Uri("/PortToPort;component/Resources/Images/24/MarInfoMarpol.png", UriKind.Relative));
                    break;
                case 4:
                    ObjImage = new BitmapImage(new Uri("/PortToPort;component/Resources/Images/24/MarInfoJWC.png", UriKind.Relative));
                    break;
                case 6:
                    ObjImage = new BitmapImage(new Uri("/PortToPort;component/Resources/Images/24/MarInfoTSS.png", UriKind.Relative));
                    break;
                case 7:
                    ObjImage = new BitmapImage(new Uri("/PortToPort;component/Resources/Images/24/MarInfoASL.png", UriKind.Relative));
                    break;
                // Index 8 loads from the 16-pixel image folder, while every other mapped index
                // uses the 24-pixel folder.
                case 8:
                    ObjImage = new BitmapImage(new Uri("/PortToPort;component/Resources/Images/16/MarInfoAreaToBeAvoided.png", UriKind.Relative));
                    break;
                case 9:
                    ObjImage = new BitmapImage(new Uri("/PortToPort;component/Resources/Images/24/MarInfoPSSA.png", UriKind.Relative));
                    break;
                case 11:
                    ObjImage = new BitmapImage(new Uri("/PortToPort;component/Resources/Images/24/MarInfoShipReporting.png", UriKind.Relative));
                    break;
                case 12:
                    ObjImage = new BitmapImage(new Uri("/PortToPort;component/Resources/Images/24/MarInfoIWL.png", UriKind.Relative));
                    break;
            }
        }

        /// <summary>
        /// Settable after construction, so a caller can replace the icon or supply one for an index
        /// the switch does not map.
        /// </summary>
        public BitmapImage ObjImage { get; set; }
        public string ObjTitle { get; set; }
        public string ObjCategory { get; set; }
        public string ObjDescription { get; set; }
    }
}
