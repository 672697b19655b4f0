/*
 * Holds one user's account, chatroom, scene and timing values as public fields, filled in a single
 * constructor call; the Serializable attribute lets Unity serialize those fields.
 */
using UnityEngine;

[System.Serializable]
public class User
{
    public string userName;
    public bool status;
    public string pwd;
    public int userID;
    public int chatroom;
    public int avtar;
    public string utime;
    public int new_id;
    public string prolific;
    public int scene;
    public float time;

    /// <summary>
    /// Arguments go in parameter order, not field order: the password comes second and status
    /// fourth.
    /// </summary>
    public User(string name, string password, int userID, bool status, int chatroom, int new_id, string prolific, string utime, int scene, float time)
    {
        this.userName = name;
        this.status = status;
        this.pwd = password;
        this.userID = userID;
        this.chatroom = chatroom;
        this.new_id = new_id;
        this.prolific = prolific;
        this.utime = utime;
        this.scene = scene;
        this.time = time;
    }
}
