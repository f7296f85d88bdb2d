using System.Diagnostics;

namespace Plugin.BravoRia.Abstractions
{
    /// <summary>
    /// The library's trace log, written to the debug listeners; id tells which object wrote it.
    /// </summary>
    public static class MPosDebug
    {
        public static void WriteLine(string message, string id = null)
        {
            Debug.WriteLine(id == null ? message : "[" + id + "] " + message);
        }
    }
}
