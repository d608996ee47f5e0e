using System;

/// <summary>
/// Runs code in its own AppDomain, so the program's static state (config, language, services)
/// stays there; the code reads "arg" and leaves its answer with Result.
/// </summary>
static class SupportCore
{
	public static object InDomain(CrossAppDomainDelegate run, string arg)
	{
		// not unloaded: Mono 6.8 aborts on threads that an unload aborts
		AppDomain domain = AppDomain.CreateDomain("core-" + Guid.NewGuid().ToString("N"), null, AppDomain.CurrentDomain.SetupInformation);
		domain.SetData("arg", arg);
		domain.DoCallBack(run);
		return domain.GetData("result");
	}

	public static void Result(object result)
	{
		AppDomain.CurrentDomain.SetData("result", result);
	}
}
