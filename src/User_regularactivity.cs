/// <summary>
/// Serializable record pairing a scene number with a Unix time string and a prolific identifier.
/// </summary>
[System.Serializable]
public class User_regularactivity
{
	public int scene;
	public string unix_time;
	public string prolific;

	public User_regularactivity(string unix_time, int scene, string prolific)
	{
		this.unix_time = unix_time;
		this.scene = scene;
		this.prolific = prolific;
	}
}
