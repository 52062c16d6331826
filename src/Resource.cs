/*
 * Gives the wizard's images, with one property for each image resource embedded under this class's
 * namespace.
 */
namespace TALDANEX.TALDANEXClient
{
    using System.Drawing;

    /// <summary>
    /// The form's images, embedded in Client.exe from Resources. The art is missing: each file is a
    /// blank placeholder.
    /// </summary>
    internal static class Resource
    {
        /// <summary>
        /// Each getter builds a new Bitmap from the manifest resource named by Resource's namespace
        /// and the file name. Every read decodes the image again and gives the caller its own
        /// object to dispose.
        /// </summary>
        internal static Bitmap activation_options { get { return new Bitmap(typeof(Resource), "activation_options.png"); } }
        internal static Bitmap select_license { get { return new Bitmap(typeof(Resource), "select_license.png"); } }
        internal static Bitmap purchase_key { get { return new Bitmap(typeof(Resource), "purchase_key.png"); } }
        internal static Bitmap enter_key { get { return new Bitmap(typeof(Resource), "enter_key.png"); } }
        internal static Bitmap globeGIFanime { get { return new Bitmap(typeof(Resource), "globeGIFanime.gif"); } }
        internal static Bitmap activation_complete { get { return new Bitmap(typeof(Resource), "activation_complete.png"); } }
        internal static Bitmap activation_unsuccessful { get { return new Bitmap(typeof(Resource), "activation_unsuccessful.png"); } }
    }
}
