using UnityEngine;
using System.IO;

public class SaveToDisk : MonoBehaviour
{
    public void SaveEvents()
    {
        // Serialize events to a CSV string
        string csvData = EventManager.Instance.SerializeEventsToCsv();

        // Define the file path (e.g., save to Application.persistentDataPath)
        string fileName = DBManager.prolific + "_events_block" + DBManager.block.ToString() + "_chat_" + DBManager.prompt_id.ToString() + ".csv";
       
        SaveCsvToDisk(csvData, fileName);
    }

    public void SaveCsvToDisk(string csvData, string fileName)
    {
        // Get the persistent data path
        string path = Path.Combine(Application.persistentDataPath, fileName);

        // Write the CSV data to the file
        File.WriteAllText(path, csvData);
       
        Debug.Log("File saved to: " + path);
    }
}
