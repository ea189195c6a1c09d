/// <summary>Turns a local path into a URL that WWW and the native loaders open.</summary>
public static class MakeFileUrl
{
	public static string Rebuild(string localPath)
	{
		if(localPath.Contains("://")) return localPath;
		return "file://" + localPath.Replace('\\', '/');
	}
}
