// Stand-in for the NativeRateUS rate-us plugin: "showing" the prompt writes its title, message and app link to the log.
using UnityEngine;

public class NativeRateUS
{
	readonly string title, message;
	string appLink;

	public NativeRateUS(string title, string message)
	{
		this.title = title;
		this.message = message;
	}

	public void SetAppLink(string appLink) => this.appLink = appLink;

	public void InitRateUS() => Debug.Log("[rate us] " + title + " | " + message + " | " + appLink);
}
