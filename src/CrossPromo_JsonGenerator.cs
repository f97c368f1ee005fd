/*
 * Builds the JSON list that the controller downloads from the entries set in the Inspector, writes
 * it to filePath and opens the written file.
 */
using UnityEngine;

public class CrossPromo_JsonGenerator : MonoBehaviour
{
    [TextArea]
    public string filePath;
    public CrossPromo_Data[] orgData;

    DataWrapper dw = new DataWrapper();

    [System.Serializable]
    public struct DataWrapper {
        public int count;
        public CrossPromo_JSON[] data;
    }

    public void GenerateJsonFile()
    {
        dw.count = orgData.Length;
        dw.data = new CrossPromo_JSON[orgData.Length];

        for (int i = 0; i < orgData.Length; i++)
        {
            dw.data[i] = orgData[i].ToJsonFormat();
        }

        // Written with line breaks and indentation; string values such as URLs stay as they are.
        string jsonStr = JsonUtility.ToJson(dw, true);
        System.IO.File.WriteAllText(filePath, jsonStr);
        // Opens the written file with the system's default program for its type.
        System.Diagnostics.Process.Start(filePath);
    }
}
