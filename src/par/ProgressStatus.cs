/*
 * Holds a progress title and percentage, and raises Changed on the setter's thread whenever either
 * value actually changes.
 */
namespace NntpApp.par 
{
    public delegate void ProgressStatusChanged(string title, int percent);

    public class ProgressStatus
    {
		string title="";
		int percent=0;
		public event ProgressStatusChanged Changed;

		public ProgressStatus()
		{
		}

		public string Title 
		{
			get { return title; }
			set {
				if (value != title) 
				{
					title = value;
					// A new title restarts at 0 percent with a single Changed call.
					percent = 0;
					Updated();
				}
			}
		}

		public int Percent 
		{
			get { return percent; }
			set {
				if (value != percent) 
				{
					percent = value;
					Updated();
				}
			}
		}

		void Updated() 
		{
			if (Changed != null) 
			{
				Changed(title, percent);
			}
		}

    }
}
