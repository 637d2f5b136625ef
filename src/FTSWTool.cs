/*
 * Shared enumerations for the tool: trace levels, pedal positions and on/off states, supported
 * foot switch models, and the setting or writing mode.
 */
namespace FTSWTool
{
    enum DebugLevel
    {
        NotTrace = 0,
        Info,
        Error,
        Debug
    };

    enum PedalType
    {
        LEFT = 1,
        RIGHT,
        CENTER,
        TOP
    };

    enum PedalState
    {
        OFF = 0,
        ON
    };

    enum FootSwitchType
    {
        NULL = 0,
        RS27_28,
        RS31,
        RS27H,
        RS28H,
        RS31H
    };

    enum AppMode
    {
        Setting = 0,
        Writing
    };
}
