using System;

/// <summary>
/// Where a ScopeProfiler reports a scope that overran its budget: Dbat telemetry, the engine
/// console, the HUD debug label.
/// </summary>
[Flags]
public enum ProfileLoggingFlags
{
	None = 0,
	Dbat = 1,
	Unity = 2,
	Hud = 4
}
