// Stand-in for Jotunn's GUIManager: the headless test and the game's TMP font.
using TMPro;

namespace Jotunn.Managers
{
    public class GUIManager
    {
        private static GUIManager _instance;
        private TMP_FontAsset _averiaSansLibre;

        public static GUIManager Instance => _instance ??= new GUIManager();

        /// <summary>Set by the host: true when it runs as a dedicated server.</summary>
        public static bool Headless { get; set; }

        public static bool IsHeadless() => Headless;

        /// <summary>One font asset named "TMP_AveriaSansLibre", made on first use (again if destroyed).</summary>
        public TMP_FontAsset TMP_AveriaSansLibre
        {
            get
            {
                if (!_averiaSansLibre)
                {
                    _averiaSansLibre = new TMP_FontAsset();
                    _averiaSansLibre.name = "TMP_AveriaSansLibre";
                }

                return _averiaSansLibre;
            }
        }
    }
}
