/// <summary>
/// Serializable record of one response: user id and name, elapsed time, x/y position, emotion
/// label, panas and slider values, a type tag and a Unix time string.
/// </summary>
[System.Serializable]
public class Embody
{
	public int userID;
	public string userName;
	public float time;
	public float posx;
	public float posy;
	public string emo;
	public float slider;
	public string type;
	public float panas;
	public string utime;
	
	/// <summary>
	/// The constructor takes panas before slider, the reverse of the field order.
	/// </summary>
	public Embody(int userID, string userName, float time,
		                  float posx, float posy, string emo, float panas, float slider, string type, string utime)
	{
		this.userID = userID;
		this.userName = userName;
		this.time = time;
		this.posx = posx;
		this.posy = posy;
		this.emo = emo;
		this.panas = panas;
		this.slider = slider;
		this.type = type;
		this.utime = utime;
	}
}
