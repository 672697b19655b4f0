/*
 * Defines the plain record types that the experiment serializes and posts as JSON, one class per
 * kind of logged event: flashes, sync presses, chat messages, likes, user status, feelings and
 * slider ratings. Each class is marked System.Serializable and keeps its data in public fields,
 * which are what Unity serialization writes out. Every constructor only copies its arguments into
 * fields, with nothing checked or computed. Many records share pid, id, order1 and order2, which
 * the shown callers fill from DBManager to tag an entry with its prompt, participant and position
 * in the ordering.
 */
using UnityEngine;
using Proyecto26;

// file that defines the JSON arrays that store the statistics

//SYNC BLOCK
[System.Serializable]
public class Sync
{
    public int pid;
    public float time1;
    public float time2;
    public string unix;
    public string id;
    public int order1;
    public int order2;
    public string task;

    /// <summary>
    /// Arguments arrive in a different order than the fields are declared (the two times first, pid
    /// third), so callers must follow this signature, not the field list. The flash scene's Sync5
    /// passes Time.time and realtimeSinceStartup as the two times, prompt_id + 1 as pid and "nan"
    /// as unix. With prompt_id 2, the record carries pid 3 and the order values found at index 2.
    /// </summary>
    public Sync(float time1, float time2, int pid, string unix, string id, int order1, int order2, string task)
    {
        this.time1 = time1;
        this.time2 = time2;
        this.unix = unix;
        this.pid = pid;
        this.id = id;
        this.order1 = order1;
        this.order2 = order2;
        this.task = task;
    }
};
[System.Serializable]
public class Pause
{
    public string eventType;
    public float time;
    public int prompt_id;

    /// <summary>
    /// Takes prompt_id before time, the reverse of the field order, so new Pause(type, 4, 12.5f)
    /// stores prompt 4 at time 12.5.
    /// </summary>
    public Pause(string eventType, int prompt_id, float time)
    {
        this.eventType = eventType;
        this.time = time;
        this.prompt_id = prompt_id;
    }
};
//FLASH BLOCK
[System.Serializable]
public class Flash
{
    public string img_name;
    public string id;
    public int scene;
    public float time;

    /// <summary>
    /// The flashing scene builds one of these per shown sprite. img_name is the sprite's name, time
    /// is the realtimeSinceStartup value taken at its onset, and scene is the active build index.
    /// Three flashes in scene 1 therefore produce three separate posts, each tagged scene 1.
    /// </summary>
    public Flash(string img_name, string id, float time, int scene)
    {
        this.id = id;
        this.img_name = img_name;
        this.time = time;
        this.scene = scene;
    }
}
// CHANNOUNCEMENT BLOCK
[System.Serializable]
public class Chatdone
{
    public int pid;
    public int room;
    public int seed;
    public int id1;
    public int id2;

    /// <summary>
    /// The capitalised Room parameter is copied into the lower-case room field; the other arguments
    /// map to fields of the same name.
    /// </summary>
    public Chatdone(int pid, int Room, int seed, int id1, int id2)
    {
        this.pid = pid;
        room = Room;
        this.seed = seed;
        this.id1 = id1;
        this.id2 = id2;
    }
}
//CHAT BLOCK
[System.Serializable]
public class ChatMsg
{
    public string userName;
    public string text;
    public int number_likes;
    public int userID;
    public int postID;
    public string utime;
    public int number_dislikes;
    public int pid;
    public string id;
    public int order1;
    public int order2;
    /// <summary>
    /// Parameter order differs from field order: likes and dislikes follow text directly, and pid
    /// comes before utime. utime is kept as a string, not a number.
    /// </summary>
    public ChatMsg(string userName, string text, int number_likes, int number_dislikes, int userID, int postID, int pid, string utime, string id, int order1, int order2)
    {
        this.userName = userName;
        this.userID = userID;
        this.postID = postID;
        this.number_likes = number_likes;
        this.number_dislikes = number_dislikes;
        this.text = text;
        this.pid = pid;
        this.utime = utime;
        this.id = id;
        this.order1 = order1;
        this.order2 = order2;
    }

}

[System.Serializable]
public class ChatMsg_read
{
    public int postID;
    public float time;
    public float tau;
    public string id;
    public int order1;
    public int order2;
    public int pid;
    public string word;

    /// <summary>
    /// word is taken first and stored unchanged; time and tau are floats, carried alongside the
    /// post and participant tags.
    /// </summary>
    public ChatMsg_read(string word, int postID, int pid, float time, float tau, string id, int order1, int order2)
    {
        this.word = word;
        this.postID = postID;
        this.pid = pid;
        this.time = time;
        this.tau = tau;
        this.id = id;
        this.order1 = order1;
        this.order2 = order2;
    }
}
// LIKES BLOCK
[System.Serializable]
public class Likes
{
    public string userName;

    public string otherName;
    public int post_id;
    public int userID;
    public int add_subtract;
    public int existing_likes;
    public double time_stamp;
    public double post_time_stamp;
    public string utime;
    public bool likeordislike;
    public string id;
    public int order1;
    public int order2;
    public int pid;

    /// <summary>
    /// The name argument fills userName. Timestamps here are doubles, unlike the float times in
    /// most other records, and utime is a separate string. likeordislike and add_subtract are
    /// stored exactly as passed, with no range applied.
    /// </summary>
    public Likes(string name, string otherName, int post_id, int userID, int add_subtract, int existing_likes, double time_stamp, double post_time_stamp, bool likeordislike, string utime, string id, int order1, int order2, int pid)
    {
        this.userName = name;
        this.otherName = otherName;
        this.userID = userID;
        this.post_id = post_id;
        this.add_subtract = add_subtract;
        this.time_stamp = time_stamp;
        this.existing_likes = existing_likes;
        this.post_time_stamp = post_time_stamp;
        this.likeordislike = likeordislike;
        this.utime = utime;
        this.pid = pid;
        this.id = id;
        this.order1 = order1;
        this.order2 = order2;

    }
}
// ROOM BLOCK

[System.Serializable]
public class ChatRoom
{
    public int number_of_users;
    public float time;
    public bool locked;
    public bool deleted;
    public int del_id;
    /// <summary>
    /// Holds one snapshot of a room. locked, deleted and del_id are each stored as passed, with no
    /// link enforced between them.
    /// </summary>
    public ChatRoom(int number_of_users, float time, bool locked, bool deleted, int del_id)
    {
        this.number_of_users = number_of_users;
        this.time = time;
        this.locked = locked;
        this.deleted = deleted;
        this.del_id = del_id;
    }
}
// USER BLOCK
[System.Serializable]
public class User_activity // logs when a user goes idle (inactive) and how long
{
    public string userName;
    public int userID;
    public int og_userID;
    public bool active;
    public float time_inactive;
    public float total_time_inactive;

    /// <summary>
    /// Both time_inactive and total_time_inactive come from the caller. The running total is not
    /// accumulated here, so the caller must supply the summed value.
    /// </summary>
    public User_activity(string name, int userID, int og_userID, bool active, float time_inactive, float total_time_inactive)
    {
        this.userName = name;
        this.og_userID = og_userID;
        this.userID = userID;
        this.active = active;
        this.time_inactive = time_inactive;
        this.total_time_inactive = total_time_inactive;
    }
}
[System.Serializable]
public class User_chatroom
{
    public string userName;
    public bool status;
    public int userID;
    public int og_userID;
    public string utime;

    /// <summary>
    /// Stores the status flag together with both the current and the original user ID, and a string
    /// time.
    /// </summary>
    public User_chatroom(string name, int userID, int og_userID, bool status, string utime)
    {
        this.userName = name;
        this.status = status;
        this.og_userID = og_userID;
        this.userID = userID;
        this.utime = utime;
    }
}
[System.Serializable]
public class User_logout // logs when a user logs out (inactive) and how long
{
    public string userName;
    public int userID;
    public int og_userID;
    public float time_logout;
    public string utime_logout;
    public int scene;

    public User_logout(string name, int userID, int og_userID, float time_logout, string utime_logout, int scene)
    {
        this.userName = name;
        this.og_userID = og_userID;
        this.userID = userID;
        this.time_logout = time_logout;
        this.utime_logout = utime_logout;
        this.scene = scene;
    }
}
[System.Serializable]
public class User_relogin // logs when a user logs back in 
{
    public int og_userID;
    public string unix_time;
    public string name;
    /// <summary>
    /// The userID argument is written to og_userID, the only ID field this record has, so the JSON
    /// carries that ID under the og_userID name.
    /// </summary>
    public User_relogin(string name, int userID, string unix_time)
    {
        this.og_userID = userID;
        this.unix_time = unix_time;
        this.name = name;
    }
    
}
[System.Serializable]
public class Chatorder
{
    public string prompt;
    public int prompt_id;
    public bool pos_stance;

    /// <summary>
    /// pos_stance is stored as given, alongside the prompt text and its numeric id.
    /// </summary>
    public Chatorder(string prompt, int prompt_id, bool pos_stance)
    {
        this.prompt = prompt;
        this.prompt_id = prompt_id;
        this.pos_stance = pos_stance;
    }
}
[System.Serializable]
public class Clean
{
    //part of std_schema
    public int chatID;
    public int blockID;
    public int order1;
    public int order2;
    public int eventID;

    //event-specific
    public string eventType;
    public string value;
    public float t0;
    public float t1;
    public float t0_time;
    public float t1_time;

    /// <summary>
    /// Arguments follow the two field groups declared above: the shared schema tags first, then
    /// eventType, value and the two pairs of start and end times. value is a string, so a numeric
    /// result must be converted before it is passed in.
    /// </summary>
    public Clean(int chatID, int blockID, int order1, int order2, int eventID, 
                 string eventType, string value, float t0, float t1, float t0_time, float t1_time)
    {
        this.chatID = chatID;
        this.blockID = blockID;
        this.order1 = order1;   
        this.order2 = order2;
        this.eventID = eventID;

        this.eventType = eventType;
        this.value = value;
        this.t0 = t0;
        this.t1 = t1;
        this.t0_time = t0_time;
        this.t1_time = t1_time;
    }
}

// OTHERS BLOCK
[System.Serializable]
public class Exitclass
{
    public int userID;
    public string prolificID;
    public string time;

    /// <summary>
    /// time is a string here, unlike the float times in most other records.
    /// </summary>
    public Exitclass(int userID, string prolificID, string time)
    {
        this.prolificID = prolificID;
        this.time = time;
        this.userID = userID;
    }
}
[System.Serializable]
public class GPTmsg
{
    public string text;
    public int number_likes;
    public bool neg_stance;
    public string id;
    public int postID;
    public string utime;
    public int number_dislikes;
    public int pid;
    public int order1;
    public int order2;

    /// <summary>
    /// number_likes, number_dislikes and utime are not set by this constructor, so a new instance
    /// holds 0, 0 and null in them until they are assigned.
    /// </summary>
    public GPTmsg(string text, bool neg_stance, string id, int postID, int pid, int order1, int order2)
    {

        this.postID = postID;
        this.text = text;
        this.pid = pid;
        this.id = id;
        this.neg_stance = neg_stance;
        this.order1 = order1;
        this.order2 = order2;
    }
}
[System.Serializable]
public class Letters
{
    public string text;
    public string id;
    public int postID;
    public int pid;
    public float time;
    public int order1;
    public int order2;

    /// <summary>
    /// Stores text with the post and participant tags, plus a float time and the order pair.
    /// </summary>
    public Letters(string text, string id, int postID, int pid, float time, int order1, int order2)
    {
        this.id = id;
        this.postID = postID;
        this.text = text;
        this.pid = pid;
        this.time = time;
        this.order1 = order1;
        this.order2 = order2;
    }
}
[System.Serializable]
public class Room
{
    public int room;

    public Room(int room)
    {
        this.room = room;
    }
}
[System.Serializable]
public class Feelings{
    public double timestamp_popup;
    public double timestamp_clicked;
    public double reaction_time;
    public string emoji;
    public int userID;
    public int type;
    public int pid;
    public string id;
    public int order1;
    public int order2;


    /// <summary>
    /// The feelings panel passes clicked before popup, and reaction_time is their difference: a
    /// popup at 10.0 and a click at 12.5 give 2.5. pid is DBManager.prompt_id, and the orders come
    /// from index prompt_id - 1. type is not set here and stays 0.
    /// </summary>
    public Feelings(string emoji, double timestamp_clicked, double timestamp_popup, double reaction_time, int userID, int pid, string id, int order1, int order2)
    {
        this.userID = userID;
        this.timestamp_popup = timestamp_popup;
        this.timestamp_clicked = timestamp_clicked;
        this.reaction_time = reaction_time;
        this.emoji = emoji;
        this.pid = pid;
        this.id = id;
        this.order1 = order1;
        this.order2 = order2;
    }
}

// LIKABILITY


[System.Serializable]
public class Likability
{
    public float value;
    public string id;
    public float time;
    public int order;
    public int pid;
    public int order1;
    public int order2;
    public int eventID;

    /// <summary>
    /// Carries a single order as well as the order1/order2 pair and an eventID. Karma below has
    /// identical fields and an identical constructor, so a layout change to one is not applied to
    /// the other.
    /// </summary>
    public Likability(string id, float value, float time, int order, int pid, int order1,
                 int order2, int eventID)
    {
        this.id = id;
        this.value = value;
        this.time = time;
        this.order = order;
        this.pid = pid;
        this.order1 = order1;
        this.order2 = order2;
        this.eventID = eventID;
    }
}
[System.Serializable]
public class Karma
{
    public float value;
    public string id;
    public float time;
    public int order;
    public int pid;
    public int order1;
    public int order2;
    public int eventID;

    /// <summary>
    /// Same layout as Likability, kept as a separate type so its records serialize under their own
    /// class.
    /// </summary>
    public Karma(string id, float value, float time, int order, int pid, int order1,
                 int order2, int eventID)
    {
        this.id = id;
        this.value = value;
        this.time = time;
        this.order = order;
        this.pid = pid;
        this.order1 = order1;
        this.order2 = order2;
        this.eventID = eventID;
    }
}
