/*
 * Static log wrapper set once by Init; until then every Info, Warn or Error call is dropped by the
 * null-conditional.
 */
using BepInEx.Logging;

namespace BerserkerEnemies;

public static class Log
{
    public static ManualLogSource Source;
    public static void Init(ManualLogSource logger)
    {
        Source = logger;
    }
    public static void Info(object msg) => Source?.LogInfo(msg);
    public static void Warn(object msg) => Source?.LogWarning(msg);
    public static void Error(object msg) => Source?.LogError(msg);
}
