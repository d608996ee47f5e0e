namespace NntpApp.nntp.scheduler
{
	/**
	 * Scheduler times are minutes after midnight, shown as "HH:MM".
	 */
	public class SchedulerUtil
	{
		/** "7:05" and "07:05" give 425; anything else, or a time past 23:59, gives -1 */
		static public int ParseTime(string text)
		{
			string[] parts = text == null ? new string[0] : text.Trim().Split(':');
			int hours, minutes;
			if (parts.Length != 2 || parts[1].Length != 2 || !int.TryParse(parts[0], out hours) || !int.TryParse(parts[1], out minutes)
				|| hours < 0 || hours > 23 || minutes < 0 || minutes > 59 || parts[0].Length > 2)
			{
				return -1;
			}
			return hours * 60 + minutes;
		}

		static public string FormatTime(int time)
		{
			return (time / 60).ToString("00") + ":" + (time % 60).ToString("00");
		}
	} // class
} // ns
