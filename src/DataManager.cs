/*
 * Holds the list of StageData records as a lazily created singleton and persists it with
 * BinaryFormatter. In the Map scene the list is saved to and read from stageData.txt in the
 * working directory; elsewhere it is saved under persistentDataPath and loaded from the bundled
 * Resources asset datas/stageData. Block layouts travel as comma-terminated strings of BlockType
 * integers, written by MakeStageData and read back by the string overload of LoadStageData.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

public sealed class VersionDeserializationBinder : SerializationBinder
{
    /// <summary>
    /// Ignores the assembly name in the stream and resolves the type in the running assembly
    /// instead; returns null when either name is empty.
    /// </summary>
    public override Type BindToType(string assemblyName, string typeName)
    {
        if (!string.IsNullOrEmpty(assemblyName) && !string.IsNullOrEmpty(typeName))
        {
            Type typeToDeserialize = null;

            assemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName;

            typeToDeserialize = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));

            return typeToDeserialize;
        }

        return null;
    }
}

public class DataManager : MonoBehaviour
{
    static DataManager _instance;
    public List<StageData> stageDatas = new List<StageData>();
    
    public int moveCount;
    public int clearCount;
    public int totalScore;

    public static DataManager it
    {
        get
        {
            if (_instance == null)
            {
                _instance = Common.CreateSingleton<DataManager>("(Singleton)DataManager");
            }
            return _instance;
        }
    }

    public void SaveStageData()
    {
        string strPath = string.Empty;
        // The Map scene writes to the working directory; other scenes write under datas in
        // persistentDataPath, which must already exist for the writer to open.
        if (SceneManager.GetActiveScene().name == "Map")
            strPath = System.Environment.CurrentDirectory + "\\stageData.txt";
        else
            strPath = Application.persistentDataPath + "/datas/stageData.txt";

        StreamWriter writer = new StreamWriter(strPath);
        BinaryFormatter formatter = new BinaryFormatter();

        formatter.Serialize(writer.BaseStream, stageDatas);
        writer.Close();
    }

    public bool LoadStageData()
    {
        if (SceneManager.GetActiveScene().name == "Map")
        {
            string strPath = System.Environment.CurrentDirectory + "\\stageData.txt";
            if (File.Exists(strPath))
            {
                using StreamReader reader = new StreamReader(strPath);
                BinaryFormatter formatter = new BinaryFormatter();
                stageDatas = (List<StageData>)formatter.Deserialize(reader.BaseStream);
                return true;
            }
        }
        else
        {
            // Outside Map the list comes from the bundled asset, read as raw bytes; false if it is
            // absent.
            TextAsset asset = Resources.Load("datas/stageData") as TextAsset;
            if (asset == null)
                return false;

            byte[] bytes = asset.bytes;
            MemoryStream ms = new MemoryStream(bytes);
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Binder = new VersionDeserializationBinder();
            stageDatas = (List<StageData>)formatter.Deserialize(ms);
            ms.Close();
            return true;
        }
        return false;
    }

    public int GetStageIndex(int stage_num)
    {
        int index = -1;

        // Searches the singleton's list rather than this instance's, skipping null entries; -1
        // when no stage matches.
        for (int i = 0; i < it.stageDatas.Count; i++)
        {
            StageData stage_data = it.stageDatas[i];
            if (stage_data != null && stage_data.stageNum == stage_num)
            {
                return i;
            }
        }
        return index;
    }

    public int GetLastStageNum()
    {
        // Falls back to stage 1 when the list is empty or its last entry is null.
        if (it.stageDatas.Count > 0)
        {
            StageData stage_data = it.stageDatas[it.stageDatas.Count - 1];
            if (stage_data != null)
            {
                return stage_data.stageNum;
            }
            else
            {
                return 1;
            }
        }
        else
        {
            return 1;
        }
    }
    public StageData GetStageData(int stage_num)
    {
        for (int i = 0; i < it.stageDatas.Count; i++)
        {
            StageData stage_data = it.stageDatas[i];
            if (stage_data != null && stage_data.stageNum == stage_num)
            {
                return stage_data;
            }
        }
        return null;
    }

    /// <summary>
    /// Drops the last split piece, the empty text after the trailing comma MakeStageData writes:
    /// "3,0,12," gives [3,0,12]. Any non-numeric piece makes int.Parse throw.
    /// </summary>
    public int[] LoadStageData(string str)
    {
        string[] s = str.Split(new char[]{','});
        int[] arr = new int[s.Length - 1];
        for (int i = 0; i < s.Length - 1; i++)
        {
            arr[i] = int.Parse(s[i]);           
        }
        return arr;
    }

    /// <summary>
    /// Null blocks are skipped, so every value after a null shifts one position earlier.
    /// </summary>
    public string MakeStageData(List<Block> block_list)
    {
        StringBuilder sb = new StringBuilder();

        for (int i = 0; i < block_list.Count; i++)
        {
            Block block = block_list[i];
            if (block != null)
                sb.AppendFormat("{0},", (int)block.type);
        }
        return sb.ToString();
    }
}
