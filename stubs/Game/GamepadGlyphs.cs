// Stand-in for the game's gamepad glyph setting (which button pictures to show).
namespace Valheim.SettingsGui
{
    public enum GamepadGlyphs
    {
        Automatic,
        Xbox,
        PlayStation,
        Switch
    }
}
