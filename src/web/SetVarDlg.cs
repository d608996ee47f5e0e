namespace NntpApp.web
{
	/// <summary>
	/// Sets the context variables for one item before TemplateIterator prints it.
	/// </summary>
	public delegate void SetVarDlg<T>(T item);
}
