/*
 * Every property getter calls Blank, so each read allocates a new, fully transparent 24 x 24
 * Bitmap. Two reads of the same name never return the same object. Nothing here caches or disposes
 * these bitmaps, so the caller owns each one it reads.
 */
using System.Drawing;

namespace MeshEdit.Properties
{
    /// <summary>
    /// The components' icons. The art is not part of this source: each name gives a blank 24 x 24 placeholder.
    /// </summary>
    internal static class Resources
    {
        static Bitmap Blank() { return new Bitmap(24, 24); }

        internal static Bitmap nt { get { return Blank(); } }
        internal static Bitmap nz { get { return Blank(); } }
        internal static Bitmap nw { get { return Blank(); } }
        internal static Bitmap nr { get { return Blank(); } }
        internal static Bitmap nq { get { return Blank(); } }
        internal static Bitmap np { get { return Blank(); } }
        internal static Bitmap oh { get { return Blank(); } }
        internal static Bitmap nu { get { return Blank(); } }
        internal static Bitmap nv { get { return Blank(); } }
        internal static Bitmap ns { get { return Blank(); } }
        internal static Bitmap ny { get { return Blank(); } }
        internal static Bitmap oa { get { return Blank(); } }
        internal static Bitmap ob { get { return Blank(); } }
    }
}
