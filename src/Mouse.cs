/// <summary>
/// Serializable record of one mouse-choice event: user id and name, elapsed time and a Unix time
/// string, cursor x/y, the two options, the selected option, whether a click happened, and a type
/// tag.
/// </summary>
[System.Serializable]
public class Mouse
{
	public int userID;
	public string userName;
	public float time;
	public float posx;
	public float posy;
	public string option1;
	public string option2;
	public string type;
	public string utime;
	public string option_selected;
	public bool clicked; 
	
	public Mouse(int userID, string userName, float time, float posx, float posy, string option1, string option2, string type, string utime, string option_selected, bool clicked)
	{
		this.userID = userID;
		this.userName = userName;
		this.time = time;
		this.posx = posx;
		this.posy = posy;
		this.option1 = option1;   
		this.option2 = option2;      
		this.type = type;
		this.utime = utime;
		this.option_selected = option_selected;
		this.clicked = clicked; 
	}
}
