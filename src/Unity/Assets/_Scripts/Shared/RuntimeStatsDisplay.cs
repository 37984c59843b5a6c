/*
 * A scene singleton component that declares no members of its own.
 */
using IdleEngine.Modules;
using Stopwatch = System.Diagnostics.Stopwatch;

public class RuntimeStatsDisplay : SceneSingleton<RuntimeStatsDisplay>
{
}
