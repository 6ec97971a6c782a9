using System;
using UnityEngine;

/// <summary>
/// Gives each test a fresh engine stand-in: no objects, time at zero, exceptions thrown out.
/// </summary>
public abstract class EngineTestBase : IDisposable
{
	protected EngineTestBase()
	{
		Engine.Reset();
		Engine.rethrowExceptions = true;
	}

	public void Dispose()
	{
		Engine.Reset();
	}
}
