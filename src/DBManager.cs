/*
 * The scripts read and write these static fields directly, and the values keep across scene loads
 * for as long as the process runs; nothing here saves them. The prompt table has two rows of four
 * questions. order1 and order2 each hold eight entries, which EventManager reads at index
 * prompt_id, falling back to -1 once prompt_id reaches their length.
 */
using System.Collections.Generic;

// Settings and state shared by every scene of the study.
public static class DBManager
{
    public static string username;
    public static string prolific;
    public static string path;
    public static string og_path;
    public static string main_path = "https://your-project-main.firebaseio.com/";
    public static string path_prefix = "https://your-project-chat";

    public static int user_id = 100;
    public static int og_user_id;
    public static int subj_id = 2;

    public static bool demo;
    public static bool neg_stance;
    public static bool pause;
    public static bool reload;

    public static int total_rooms = 10;
    public static int chatroom;
    public static int seed;

    public static int prompt_id;
    public static int last_post_id;
    public static int block;
    public static int block_id = 4;
    public static int num_rewards;
    public static int time_passed;
    public static int last_t;
    public static int likabilityEventID;

    public static int[] ids = { 0, 0 };

    public static string[,] prompts =
    {
        { "Should social media be regulated?", "Is working from home better than working at the office?", "Should college be free?", "Are video games good for children?" },
        { "Should cars be banned from city centres?", "Is space exploration worth its cost?", "Should homework be abolished?", "Should voting be mandatory?" }
    };
    /// <summary>
    /// Entries at the same index go together: prompt_id 4 is logged with order1 1 and order2 0.
    /// </summary>
    public static int[] order1 = { 0, 0, 0, 0, 1, 1, 1, 1 };
    public static int[] order2 = { 0, 1, 1, 0, 0, 1, 1, 0 };

    /// <summary>
    /// The demo has a single prompt, held in a one-by-one table.
    /// </summary>
    public static string[,] prompts_demo = { { "What is your favourite season and why?" } };
    public static int[] order1_demo = { 0 };

    public static float chat_time = 3;
    public static float chat_time_demo = 1;
    public static float first5;
    public static float first5_t1;

    public static float tau_like = 0.5f;
    public static float tau_words = 0.25f;
    public static float time_bw_msg_like = 1f;
    public static float t_like = 5f;
    public static float like_animation_time = 0.2f;

    public static List<int> karma_dis = new List<int> { 0, 2, 4, 0, 2, 4 };
}
