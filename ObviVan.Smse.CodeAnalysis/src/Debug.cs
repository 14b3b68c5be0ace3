/*
 * Declares one static method, AttachOrBreak, whose body runs no statements.
 */
using System.Diagnostics;

namespace ObviVan.Smse.CodeAnalysis
{
    public static class Debug
    {
        public static void AttachOrBreak()
        {
        }
    }
}
