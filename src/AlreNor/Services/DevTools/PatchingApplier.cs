/*
 * Runs upgrade actions registered per app version, once per process, for each registered version
 * newer than the one last saved on the device. The current app version is saved before any patch
 * runs. Versions are compared numerically, segment by segment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlreNor.Services.DevTools.Cache;
using UnityEngine;

namespace AlreNor.Services.DevTools
{
	public static class PatchingApplier
	{
		private const string ALREADY_PATCH = "PATCHS ALREADY APPLIED";
		private const string PATCH_ALREADY_EXIST = "A PATCHS ALREADY EXIST FOR THIS VERSION";

		const string KeyVersion = "PATCH_VERSION";

		private static bool applied = false;
		private static readonly Dictionary<string, Action> registeredPatches = new Dictionary<string, Action>();

		public static void RegisterPatch(string version, Action patch)
		{
			// A duplicate version is ignored with a warning, and the first registered action is
			// kept.
			if (registeredPatches.ContainsKey(version)) { Debug.LogWarning(PATCH_ALREADY_EXIST); return; }
			registeredPatches.Add(version, patch);
		}

		/// <summary>
		/// Patches registered after this call never run, and a second call only logs a warning.
		/// startingFromVersion stands in for the saved version on a device that has none.
		/// </summary>
		public static void Apply(string startingFromVersion = null)
		{
			if (applied)
			{
				Debug.LogWarning(ALREADY_PATCH);
				return;
			}
			applied = true;
			ApplyPatches(registeredPatches, startingFromVersion);
		}

		private static string GetSavedVersion(string initialVersion)
		{
			// Getting the last version the user has saved
			var savedVersion = (string) DataCache.GetValue(KeyVersion);

			// If we don't save the last version, it wa sthe first time user used a version with patching, we need to use the initialVersion
			if (string.IsNullOrEmpty(savedVersion)) return initialVersion ?? Application.version;
			return savedVersion;
		}

		private static void ApplyPatches(Dictionary<string, Action> patches, string initialVersion)
		{
			var actualVersion = Application.version;
			var lastSavedVersion = GetSavedVersion(initialVersion);

			if(lastSavedVersion == actualVersion) { SaveActualVersion(); return; } //If lastSavedVersion == actualVersion, no need to go further : user has already apply all patches and there will be no new ones.

			// Saved before the patches run, so a patch that throws is not run again on the next
			// launch.
			SaveActualVersion();
			var neededVersionPatches = GetNeededVersionsPatch(patches.Keys.ToArray(), lastSavedVersion);

			foreach (var neededVersionPatch in neededVersionPatches)
			{
				if (patches.ContainsKey(neededVersionPatch)) patches[neededVersionPatch]();
			}
		}

		/// <summary>
		/// Sorted ascending so patches run oldest first, and only versions strictly greater than
		/// the saved one are returned. Example: registered 1.2, 1.10 and 2.0 with 1.2 saved yields
		/// 1.10, then 2.0.
		/// </summary>
		private static IEnumerable<string> GetNeededVersionsPatch(string[] registeredVersions, string actualVersion)
		{
			var versionsList = registeredVersions.ToList();
			versionsList.Sort(CompareVersionString);

			foreach (var requiredVersion in versionsList)
			{
				if (CompareVersionString(requiredVersion, actualVersion) > 0)
				{
					yield return requiredVersion;
				}
			}
		}

		public static int CompareVersionString(string v1, string v2)
		{
			if (v1 == null) return -1;
			if (v2 == null) return 1;
			var v1Array = v1.Split('.');
			var v2Array = v2.Split('.');
			return CompareVersionArray(v1Array, v2Array);
		}

		public static int CompareVersionArray(string[] v1Array, string[] v2Array)
		{
			return CompareVersionList(v1Array.ToList(), v2Array.ToList());
		}

		/// <summary>
		/// Compares the first segments as ints, then recurses on the rest. Once all shared segments
		/// match, the shorter list sorts first, so 1.2 &lt; 1.2.0. int.Parse throws on a
		/// non-numeric segment such as '2b'. The lists are consumed in place, and
		/// CompareVersionArray passes fresh copies made by ToList.
		/// </summary>
		public static int CompareVersionList(List<string> v1List, List<string> v2List)
		{
			if (v1List.Count == 0 || v2List.Count == 0)
			{
				if (v1List.Count == 0 && v2List.Count == 0) return 0;
				if (v1List.Count == 0) return -1;
				return 1;
			}

			if (int.Parse(v1List[0]) > int.Parse(v2List[0])) return 1;
			if (int.Parse(v1List[0]) < int.Parse(v2List[0])) return -1;

			v1List.RemoveAt(0);
			v2List.RemoveAt(0);

			return CompareVersionList(v1List, v2List);
		}

		private static void SaveActualVersion()
		{
			DataCache.CacheValue(KeyVersion, Application.version, -1L, TIME_UNIT.Milliseconds, true);
		}
	}
}
