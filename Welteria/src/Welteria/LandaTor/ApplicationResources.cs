/*
 * Holds process-wide static text, one caption font and the bitmaps and icon the UI shares, each
 * loaded once from resources embedded in the assembly that defines this class. Static field
 * initializers run together the first time the class is touched. If any resource name is missing,
 * its constructor throws, and the whole type then fails with a TypeInitializationException.
 */
using System.Drawing;

namespace Welteria.LandaTor
{
    [System.Reflection.Obfuscation(Feature = "rename", Exclude = true)]
    public class ApplicationResources
    {
        /// <summary>
        /// Neither title has an initializer, so both stay null until some code assigns them.
        /// </summary>
        public static string ApplicationTitle;
        public static string ApplicationSubTitle;
        
        public static string SupportEmail = "support@vendor.example";
        /// <summary>
        /// Field initializers run in textual order, so SupportEmail must stay declared above this
        /// line or it is concatenated as null. The text is built once, so assigning SupportEmail
        /// later does not change SupportText.
        /// </summary>
        public static string SupportText = "For all support queries contact Meerkat Support (" + SupportEmail + ").";
        public static string LegalText = "Meerkat is © 2009 Welteria Defence and Security";

        /// <summary>
        /// One shared Font instance that every user gets by reference, so no caller should dispose
        /// it.
        /// </summary>
        public static readonly Font CaptionFont = new Font("Arial", 14F, FontStyle.Regular);

        /// <summary>
        /// Bitmap(Type, string) prefixes the name with the type's namespace, so this looks up the
        /// manifest resource "Welteria.LandaTor.Resources.AllChannels.png"; every image below
        /// follows the same rule.
        /// </summary>
        public static readonly Bitmap AllChannelsImage = new Bitmap(typeof(ApplicationResources), "Resources.AllChannels.png");
        public static readonly Bitmap SelectAllChannelsImage = new Bitmap(typeof(ApplicationResources), "Resources.SelectAllChannels.png");
        public static readonly Bitmap SelectNoChannelsImage = new Bitmap(typeof(ApplicationResources), "Resources.SelectNoChannels.png");
        public static readonly Bitmap OneChannelImage = new Bitmap(typeof(ApplicationResources), "Resources.screen.png");
        public static readonly Bitmap OpenFileImage = new Bitmap(typeof(ApplicationResources), "Resources.OpenFile.png");
        public static readonly Bitmap OpenWizardImage = new Bitmap(typeof(ApplicationResources), "Resources.Wizard.png");
        public static readonly Bitmap CloseFileImage = new Bitmap(typeof(ApplicationResources), "Resources.CloseFile.png");
        public static readonly Bitmap PrintFrameImage = new Bitmap(typeof(ApplicationResources), "Resources.Print.png");
        public static readonly Bitmap SaveFrameImage = new Bitmap(typeof(ApplicationResources), "Resources.Save.png");
        public static readonly Bitmap AlertImage = new Bitmap(typeof(ApplicationResources), "Resources.AlertIcon.png");
        public static readonly Bitmap LoudspeakerImage = new Bitmap(typeof(ApplicationResources), "Resources.loudspeaker.png");
        public static readonly Bitmap LoudspeakerImageNo = new Bitmap(typeof(ApplicationResources), "Resources.loudspeaker_no.png");
        public static readonly Bitmap LoudspeakerImageGrey = new Bitmap(typeof(ApplicationResources), "Resources.loudspeaker_grey.png");
        public static readonly Bitmap InfoImage = new Bitmap(typeof(ApplicationResources), "Resources.Info.png");
        public static readonly Bitmap InfoImage2 = new Bitmap(typeof(ApplicationResources), "Resources.infoBlack.png");
        public static readonly Bitmap CameraIconImage = new Bitmap(typeof(ApplicationResources), "Resources.camera_icon.png");
        /// <summary>
        /// Icon(Type, string) resolves its name with the same namespace prefix as the bitmaps.
        /// </summary>
        public static readonly Icon CCTVIcon = new Icon(typeof(ApplicationResources), "Resources.cctv.ico");

        public static readonly Bitmap BookmarkImage = new Bitmap(typeof(ApplicationResources), "Resources.add-item.png");
        public static readonly Bitmap ShowbookmarksImage = new Bitmap(typeof(ApplicationResources), "Resources.Bookmark.png");

        public static readonly Bitmap VideoImage = new Bitmap(typeof(ApplicationResources), "Resources.Film.png");
        public static readonly Bitmap SplitImage = new Bitmap(typeof(ApplicationResources), "Resources.split.png");        
    }
}
