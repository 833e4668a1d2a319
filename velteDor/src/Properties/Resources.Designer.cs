namespace velteDor.Properties
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.Resources;
    using System.Runtime.CompilerServices;

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [DebuggerNonUserCode]
    [CompilerGenerated]
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("velteDor.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static Bitmap live => (Bitmap)ResourceManager.GetObject("live", resourceCulture);

        internal static Bitmap video => (Bitmap)ResourceManager.GetObject("video", resourceCulture);

        internal static Bitmap stream => (Bitmap)ResourceManager.GetObject("stream", resourceCulture);

        internal static Bitmap enlarge => (Bitmap)ResourceManager.GetObject("enlarge", resourceCulture);

        internal static Bitmap viewline300 => (Bitmap)ResourceManager.GetObject("viewline300", resourceCulture);
    }
}
