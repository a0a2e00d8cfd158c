// Stand-in for Jotunn's Main plug-in class: only its GUID, which other plug-ins name as a dependency.
namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}
