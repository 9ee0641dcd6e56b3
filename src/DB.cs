/*
 * Holds the game's static car, track and achievement tables and the enums their entries use. Load
 * reads the Car and Track text assets from Resources/Data, parses each Data element into a CarInfo
 * or TrackInfo, and appends it to the matching static list in document order. The lists are not
 * cleared here, so each Load call appends another full copy; other code reads the lists directly
 * once Load has run.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;
/// <summary>
/// Static tables shared across the game. Load fills them from TextAssets under Resources/Data.
/// </summary>
public class DB {
	
	/// <summary>
	/// Entries keep the order of the Data elements in the XML. UID comes from the ID element and is
	/// not used as a list index, so an entry's UID and its list position can differ.
	/// </summary>
	public static List<CarInfo> kCarInfoList = new List<CarInfo>();
	public static List<TrackInfo> kTrackInfoList = new List<TrackInfo>();
	
	public static List<AchievementInfo> kAchievementInfoList = new List<AchievementInfo>();
	
	public enum CarClass { S, A, B, C, D, };
	public class CarInfo
	{
		public int UID;
		public string name;
		public int maxSpeedLevel;
		public int minSpeedLevel;
		public int accelerationLevel;
		public int breakLevel;
		public int curveLevel;
		public int price;
		public string prefab;
		public CarClass classLevel;
		public string sprite;
		
	}
	
	/// <summary>
	/// Parses every Car/Data element of Resources/Data/_fileName into a CarInfo. Resources.Load
	/// returns null for a missing asset, which makes the .text access throw. A missing child
	/// element makes InnerText throw, and non-numeric text makes int.Parse throw; either leaves the
	/// entries parsed so far in the list.
	/// </summary>
	private static void CarXmlLoad(string _fileName) {
		
		
		TextAsset textressource = (TextAsset) Resources.Load("Data/"+_fileName);
		
		XmlDocument xmldoc = new XmlDocument();
		// With no resolver, LoadXml does not fetch external DTDs or entities that the text refers
		// to.
		xmldoc.XmlResolver = null;
		xmldoc.LoadXml(textressource.text);
		
		XmlNodeList nodelist = xmldoc.SelectNodes("Car/Data");
		for (int i = 0; i < nodelist.Count; ++i) {
			XmlNode node = nodelist[i];
			CarInfo model = new CarInfo();
			
			model.UID = int.Parse(node.SelectSingleNode("ID").InnerText);
			
			model.name = node.SelectSingleNode("Name").InnerText;
			
			model.maxSpeedLevel= int.Parse(node.SelectSingleNode("MaxSpeed").InnerText);
			model.minSpeedLevel = int.Parse(node.SelectSingleNode("MinSpeed").InnerText);
			model.accelerationLevel = int.Parse(node.SelectSingleNode("Acceleration").InnerText);
			model.breakLevel =int.Parse(node.SelectSingleNode("Break").InnerText);
			model.curveLevel =int.Parse(node.SelectSingleNode("Curve").InnerText);
			
			model.price = int.Parse(node.SelectSingleNode("Price").InnerText);
			// The class text is checked with culture-sensitive CompareTo against each letter in
			// turn. Text that matches none, such as lower-case "s", keeps the enum default,
			// CarClass.S.
			string classText = node.SelectSingleNode("Class").InnerText;
			if (classText.CompareTo("S") == 0) 
			{
				model.classLevel = CarClass.S;
			}
			if (classText.CompareTo("A") == 0) 
			{
				model.classLevel = CarClass.A;
			}
			if (classText.CompareTo("B") == 0) 
			{
				model.classLevel = CarClass.B;
			}
			if (classText.CompareTo("C") == 0) 
			{
				model.classLevel = CarClass.C;
			}
			if (classText.CompareTo("D") == 0) 
			{
				model.classLevel = CarClass.D;
			}
			
			model.prefab = node.SelectSingleNode("Prefab").InnerText;
			model.sprite = node.SelectSingleNode("Sprite").InnerText;
		
			kCarInfoList.Add(model);
		}
		
	}
	
	public enum DriveLevel { Easy, Medium,	Hard,	VeryHard, Extreme, };
	public enum RewardState
	{
		NotRecieve,
		Receivable,
		Received,
	}
	/// <summary>
	/// Members have explicit integer values, so casts to and from int give these fixed numbers
	/// whatever the declaration order.
	/// </summary>
	public enum TargetType
	{
		DeathCount	= 0,	
		CarCount	= 1,
		TrackClearCount 	= 2,
		TargetTrackClear = 3,
		TargetTrackRecord = 4,
		EveryPlayUpload = 5,
	};
	public enum RewardType
	{
		Coin,
		Car,
	};
	
	
	public class TrackInfo
	{
		public int UID;
		public string name;
		public float ambientRed;
		public float ambientGreen;
		public float ambientBlue;
		public string skybox;
		public string prefab;
		public DriveLevel driveLevel;
		public string openTrack;
		public string sprite;
		public float mission1;
		public float mission2;
		public float mission3;
		public float mission4;
		
		public string leaderboardid;
	}
	
	/// <summary>
	/// Follows the same steps as CarXmlLoad for Track/Data elements and throws in the same way on a
	/// missing asset, a missing element or a malformed number.
	/// </summary>
	private static void TrackXmlLoad(string _fileName) {
		
		
		TextAsset textressource = (TextAsset) Resources.Load("Data/"+_fileName);
		
		XmlDocument xmldoc = new XmlDocument();
		xmldoc.XmlResolver = null;
		xmldoc.LoadXml(textressource.text);
		
		XmlNodeList nodelist = xmldoc.SelectNodes("Track/Data");
		for (int i = 0; i < nodelist.Count; ++i) {
			XmlNode node = nodelist[i];
			TrackInfo model = new TrackInfo();
			
			model.UID = int.Parse(node.SelectSingleNode("ID").InnerText);
			
			model.name = node.SelectSingleNode("Name").InnerText;
			model.skybox = node.SelectSingleNode("SkyBox").InnerText;
			// Each ambient channel is divided by 255, so 255 gives 1.0 and 128 gives about 0.502.
			model.ambientRed = float.Parse(node.SelectSingleNode("AmbientRed").InnerText)/255;
			model.ambientGreen = float.Parse(node.SelectSingleNode("AmbientGreen").InnerText)/255;
			model.ambientBlue =float.Parse(node.SelectSingleNode("AmbientBlue").InnerText)/255;
			
			model.prefab = node.SelectSingleNode("Prefab").InnerText;
			
			string levelText = node.SelectSingleNode("Level").InnerText;
			if (levelText.CompareTo("Easy") == 0) 
			{
				model.driveLevel = DriveLevel.Easy;
			}
			if (levelText.CompareTo("Medium") == 0) 
			{
				model.driveLevel= DriveLevel.Medium;
			}
			if (levelText.CompareTo("Hard") == 0) 
			{
				model.driveLevel = DriveLevel.Hard;
			}
			if (levelText.CompareTo("VeryHard") == 0) 
			{
				model.driveLevel = DriveLevel.VeryHard;
			}
			// Any unmatched level leaves the default, DriveLevel.Easy.
			if (levelText.CompareTo("Extreme") == 0) 
			{
				model.driveLevel = DriveLevel.Extreme;
			}
			// OpenTrack is the only optional element read here; when it is absent, openTrack stays
			// null.
			if(node.SelectSingleNode("OpenTrack") != null)
			{
				model.openTrack = node.SelectSingleNode("OpenTrack").InnerText;
			}
			
			model.sprite = node.SelectSingleNode("Sprite").InnerText;

			model.mission1 = float.Parse(node.SelectSingleNode("Mission1").InnerText);
			model.mission2 = float.Parse(node.SelectSingleNode("Mission2").InnerText);
			model.mission3 = float.Parse(node.SelectSingleNode("Mission3").InnerText);
			model.mission4 = float.Parse(node.SelectSingleNode("Mission4").InnerText);
			kTrackInfoList.Add(model);
		}
		
	}
	
	
	/// <summary>
	/// Each target and reward carries both a string slot and an integer slot, so one record can
	/// hold either kind of value.
	/// </summary>
	public class AchievementInfo
	{
		public int UID;
		public string title;	// 타이틀
		public string description;	// 설명
		
		public TargetType targetType;	// 타입
		public string targetValue_str;	// 타겟 데이터 값
		public int targetValue_num;	// int
		
		public RewardType rewardType;	// 보상 타입
		public string rewardValue_str;	// 보상 값
		public int rewardValue_num;	// int
		
		public string image;	// 이미지
		
	}
	
	
	
	
	
	
	/// <summary>
	/// Cars load before tracks, so an exception in CarXmlLoad stops Load before any track is read.
	/// </summary>
	public static void Load() {
		CarXmlLoad("Car");
		TrackXmlLoad("Track");
	}
	
}
