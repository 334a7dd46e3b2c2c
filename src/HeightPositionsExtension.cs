/*
 * Treats HeightPosition as a bit set: getTypes splits a value into its single-bit flags from 1 to
 * 64, and contains, matches and GetString build on that.
 */
using System.Collections.Generic;

public static class HeightPositionsExtension {

	public static List<AlreNor.Services.GameTools.PatternSpawner.HeightPosition> getTypes(
		this AlreNor.Services.GameTools.PatternSpawner.HeightPosition type) {
		var listType = new List<AlreNor.Services.GameTools.PatternSpawner.HeightPosition>();
		var inttype = (int) type;
		// Bits above 64 are not listed, so they never take part in matches or GetString.
		foreach (var currType in new List<int> {1, 2, 4, 8, 16, 32, 64}) {
			if ((inttype & currType) != 0) {
				listType.Add((AlreNor.Services.GameTools.PatternSpawner.HeightPosition) currType);
			}
		}
		return listType;
	}

	public static bool contains(this AlreNor.Services.GameTools.PatternSpawner.HeightPosition type,
		AlreNor.Services.GameTools.PatternSpawner.HeightPosition target) {
		return ((type & target) != 0);
	}

	/// <summary>
	/// True when any one flag of type is also set in target. For example, 5 (1|4) against 12 (4|8)
	/// shares 4 and matches, but 5 against 2 does not.
	/// </summary>
	public static bool matches(this AlreNor.Services.GameTools.PatternSpawner.HeightPosition type,
		AlreNor.Services.GameTools.PatternSpawner.HeightPosition target) {
		var heightPositions = getTypes(type);
		foreach (var heightPosition in heightPositions) {
			if (contains(target, heightPosition)) {
				return true;
			}
		}
		return false;
	}

	public static string GetString(this AlreNor.Services.GameTools.PatternSpawner.HeightPosition type) {
		var res = string.Empty;
		var types = getTypes(type);
		for (int i = 0; i < types.Count; i++) {
			res += types[i].ToString();
			if (i < types.Count - 1) {
				res += ", ";
			}
		}
		return res;
	}
}
