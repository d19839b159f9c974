// Stands in for the customised iTextSharp's System.util.Util (EqualsIgnoreCase): hands on to
// iTextSharp.LGPLv2.Core's.
extern alias lgpl;

namespace System.util
{
    public static class Util
    {
        public static bool EqualsIgnoreCase(string s1, string s2) => lgpl::System.util.Util.EqualsIgnoreCase(s1, s2);
    }
}
