/*
 * Checks the CSV produced from logged events: a header row, then one row per event, with chat and
 * block read from DBManager when each event is logged and values containing commas quoted.
 */
using UnityEngine;

public class EventManagerTests
{
    [Fact]
    public void Events_come_out_as_csv_with_chat_block_and_order_taken_from_the_study_state()
    {
        using var world = new World();
        DBManager.prompt_id = 1;
        DBManager.block = 2;
        EventManager.Instance.LogEvent(5, "msgSent", "yes, I agree", 0f, 1.5f, 2f, 3.5f);
        DBManager.prompt_id = 8;
        EventManager.Instance.LogEvent(0, "5", "nan", 0f, 0f, 0f, 0f);

        // TrimEnd drops the final newline, so the split gives exactly the header and two rows.
        string[] lines = EventManager.Instance.SerializeEventsToCsv().TrimEnd().Split('\n');

        Assert.Equal("chatID,blockID,order1,order2,eventID,eventType,value,t0,t1,t0_time,t1_time", lines[0]);
        Assert.Equal("1,2,0,1,5,msgSent,\"yes, I agree\",0,1.5,2,3.5", lines[1]);
        // The event logged under prompt 8 gets -1 in both order columns, while the one under
        // prompt 1 gets 0 and 1.
        Assert.Equal("8,2,-1,-1,0,5,nan,0,0,0,0", lines[2]);
    }
}
