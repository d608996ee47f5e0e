/*
 * Tests membership in a fixed set of CRC32 values. A flag table of 65536 entries, indexed by the
 * low 16 bits, rejects most misses cheaply, and only values whose bucket is flagged are looked up
 * in the Map.
 */
using NntpApp.util;

namespace NntpApp.par {
/// <summary>
/// Set of uint's
/// </summary>
public class CRCHashSet {
	private const int SIZE = 1 << 16;
	private const uint SIZE_MASK = SIZE - 1;

	private readonly uint[] crc32;
	private readonly bool[] flags;
	private readonly Map<uint, bool> Map;

	public CRCHashSet(uint[] crc32) {
		this.crc32 = crc32;
		flags = new bool[SIZE];
		for (int i = 0; i < SIZE; i++) {
			flags[i] = false;
		}
		foreach (uint x in crc32) {
			flags[(int) (x & SIZE_MASK)] = true;
		}
		Map = new Map<uint, bool>();
		foreach (uint x in crc32) {
			Map[x] = true;
		}
	}

	public bool Contains(uint test_crc) {
		// Example: 0x1234ABCD checks flags[0xABCD] first.
		if (!flags[(int)(test_crc & SIZE_MASK)]) {
			return false;
		}
		return Map.ContainsKey(test_crc);
	}
}
}
