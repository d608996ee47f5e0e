/*
 * Records a local file path, which checks have run on it, and the hash kept in Hash16k.
 */
using System;
using System.IO;
using NntpApp.util;

namespace NntpApp.par 
{
	public class LocalFile 
	{
		public string Path;
		public bool CheckedData;
		public bool CheckedPar;
		public MD5Hash Hash16k;

		public LocalFile(String path)
		{
			this.Path = path;
		}
	}

}
