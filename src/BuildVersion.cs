using UnityEngine;

/// <summary>
/// The build's version and branch, set on the scene object that Main finds at start.
/// </summary>
public class BuildVersion : MonoBehaviour
{
	public enum BuildBranch
	{
		Dev, Design, QA, QAAsia, QAAsiaADK, SixZero, SixZeroAsia, SixZeroAsiaADK, SixOne, SixOneAsia,
		SixOneAsiaADK, SixTwo, SixTwoAsia, SixTwoAsiaADK, SixThree, SixThreeAsia, SixThreeAsiaADK,
		QAPAST, QAADK, EventSys, Automation, QAPROD, Live, LiveADK, LiveAsia, LiveADKAsia, Stage,
		Internal, TagDev, TagNewDev, DevBox1, ScottDev, TristanDev, KaylaDev, PisanoDev, AlejandroDev,
		FeliciaDev, SarahDev, ZackDev, KelseyDev, MooseDev, MilotaDev, RebeccaDev, FeblesDev,
		FroehlichDev
	}

	public BuildBranch Branch = BuildBranch.Dev;

	public int VersionMajor = 1;

	/// <summary>
	/// Branch folder of the downloadable configs, loc files and bundles; empty means the branch name.
	/// </summary>
	public string AssetBundlesBranch = string.Empty;

	public string Language = "en";

	/// <summary>
	/// Name of a config the server should hand out instead of the branch's own; empty for none.
	/// </summary>
	public string OverrideConfig = string.Empty;

	public string MasterVersionString { get; private set; }

	/// <summary>
	/// The build's loc table: the language with the major version it was made for, e.g. "en_6".
	/// </summary>
	public string LocWithID { get; private set; }

	public void Init()
	{
		if (string.IsNullOrEmpty(AssetBundlesBranch))
		{
			AssetBundlesBranch = Branch.ToString();
		}
		MasterVersionString = VersionMajor + " " + Branch;
		LocWithID = Language + "_" + VersionMajor;
	}
}
