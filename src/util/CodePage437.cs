using System;
using System.Text;

namespace NntpApp.util
{
	/// <summary>
	/// The DOS code page 437 (box drawing of NFO art): bytes below 128 are ASCII.
	/// </summary>
	public class CodePage437
	{
		public static readonly CodePage437 Instance = new CodePage437();

		private const string High =
			"ÇüéâäàåçêëèïîìÄÅÉæÆôöòûùÿÖÜ¢£¥₧ƒáíóúñÑªº¿⌐¬½¼¡«»" +
			"░▒▓│┤╡╢╖╕╣║╗╝╜╛┐└┴┬├─┼╞╟╚╔╩╦╠═╬╧╨╤╥╙╘╒╓╫╪┘┌█▄▌▐▀" +
			"αßΓπΣσµτΦΘΩδ∞φε∩≡±≥≤⌠⌡÷≈°∙·√ⁿ²■\u00a0";

		private CodePage437()
		{
		}

		public string GetString(byte[] data, int index, int count)
		{
			StringBuilder sb = new StringBuilder(count);
			for (int i = index; i < index + count; i++)
				sb.Append(data[i] < 128 ? (char)data[i] : High[data[i] - 128]);
			return sb.ToString();
		}
	}
}
