/*
 * Keeps the player's progress and options in static int fields mirrored to PlayerPrefs, with 0 and
 * 1 standing for booleans. Init must run first: it loads the saved values when the dataInit key
 * exists, or writes defaults for a new player. Most setters call WriteData, which rewrites every
 * key, while SetSFXOn and SetRated write only their own key. WinLevel raises the maximum unlocked
 * level after a win and counts shuffle rounds for level 999.
 */
using UnityEngine;

public static class Settings {

  /// <summary>
  /// Highest playable level, saved under the key "dataMaxLevels".
  /// </summary>
  static int dataMaxLevel;
  static int dataContestSubmitted;
  static int dataSFXOn;
  static int dataAppRated;
  static int dataShuffleCount;
  static int dataDonationOK;
  static int dataDidntLike;
  static int dataUnlockAllLevels;
  static int dataFreeLevelDialogShown;
  
  static string[] achievementString = {"level20", "level40", "level60", "alllevels"};

  /**
    * Init with default data
    */
  public static void Init() {
    // WriteData always writes dataInit, so any earlier save takes the load path.
    if(PlayerPrefs.HasKey("dataInit")) {
      LoadData(); //existing data
    } else {
      //default data for a new player
      dataMaxLevel = 1;
      dataContestSubmitted = 0;
      dataSFXOn = 1;
      dataAppRated = 0;
      dataShuffleCount = 1;
      dataDonationOK = 0;
      dataFreeLevelDialogShown = 0;
      dataDidntLike = 0;
      dataUnlockAllLevels = 0;
      Debug.Log("Initializing save game.");
      WriteData();
    }
    
    Debug.Log("Player data initialized.");
  }
  
  /// <summary>
  /// Also raises the max level to at least 41, so the button for level 41 becomes playable.
  /// </summary>
  public static void SetUnlockAllLevels() {
    dataUnlockAllLevels = 1;
    
    if(dataMaxLevel < 41) {
      dataMaxLevel = 41;
    }
    
    WriteData();
  }
  
  public static bool GetUnlockAllLevels() {
    bool b;
    b = dataUnlockAllLevels == 1 ? true : false;
    return b;
  }

  private static void ProcessAuthentication(bool success) {
    Debug.Log("Authenticate social user.");
    if (success) {
      Debug.Log("Authenticated.");
      
    }
    else {
      Debug.Log("Failed to authenticate");
    }
  }

  /**
    * Load player data
    */
  public static void LoadData() {
    // Keys read without a default give 0 when missing.
    dataMaxLevel = PlayerPrefs.GetInt("dataMaxLevels");
    dataContestSubmitted = PlayerPrefs.GetInt("dataContestSubmitted");
    dataSFXOn = PlayerPrefs.GetInt("dataSFXOn");
    dataAppRated = PlayerPrefs.GetInt("dataAppRated");
    dataShuffleCount = PlayerPrefs.GetInt("dataShuffleCount", 1);
    dataDonationOK = PlayerPrefs.GetInt("dataDonationOK", 0);
    dataDidntLike = PlayerPrefs.GetInt("dataDidntLike", 0);
    dataFreeLevelDialogShown = PlayerPrefs.GetInt("dataFreeLevelDialogShown", 0);
    dataUnlockAllLevels = PlayerPrefs.GetInt("dataUnlockAllLevels", 0);
  }
  
  /**
    * Write player data
    */
  public static void WriteData() {
    PlayerPrefs.SetInt("dataInit", 1);
    PlayerPrefs.SetInt("dataMaxLevels", dataMaxLevel);
    PlayerPrefs.SetInt("dataSFXOn", dataSFXOn);
    PlayerPrefs.SetInt("dataContestSubmitted", dataContestSubmitted);
    PlayerPrefs.SetInt("dataAppRated", dataAppRated);
    PlayerPrefs.SetInt("dataShuffleCount", dataShuffleCount);
    PlayerPrefs.SetInt("dataDonationOK", dataDonationOK);
    PlayerPrefs.SetInt("dataDidntLike", dataDidntLike);
    PlayerPrefs.SetInt("dataFreeLevelDialogShown", dataFreeLevelDialogShown);
    PlayerPrefs.SetInt("dataUnlockAllLevels", dataUnlockAllLevels);
  }
  
  //GETTER&SETTER
  
  public static int GetMaxLevel() {
    return dataMaxLevel;
  }
  
  public static bool GetContestSubmitted() {
    // Reads the stored key again instead of using the cached field.
    dataContestSubmitted = PlayerPrefs.GetInt("dataContestSubmitted");
    bool b = dataContestSubmitted == 0 ? false : true;
    return b;
  }
  
  public static bool GetSFXOn() {
    bool b;
    b = dataSFXOn == 1 ? true : false;
    return b;
  }
  
  public static void SetSFXOn(bool b) {
    dataSFXOn = b ? 1 : 0;
    PlayerPrefs.SetInt("dataSFXOn" , dataSFXOn);
  }
  
  public static void SetContestSubmitted(bool b) {
    dataContestSubmitted = b ? 1 : 0;
    WriteData();
  }
  
  public static bool GetRated() {
    bool b = dataAppRated == 0 ? false : true;
    return b;
  }
  
  public static int GetShuffleCount() {
    return dataShuffleCount;
  }
  
  public static void SetRated(bool b) {
    dataAppRated = b ? 1 : 0;
    PlayerPrefs.SetInt("dataAppRated" , dataAppRated);
  }
  
  /// <summary>
  /// Below 41 the max jumps to 41; at 41 or more it jumps to 100 only when all levels are unlocked;
  /// otherwise the values are just written again.
  /// </summary>
  public static void UnlockCheat() {
    if(dataMaxLevel < 41) {
      dataMaxLevel = 41;
    } else if(GetUnlockAllLevels()) {
      dataMaxLevel = 100;
    }
    WriteData();
  }
  
  public static void SetDonationOK(bool b) {
    dataDonationOK = b ? 1 : 0;
    WriteData();
  }
  
  public static bool GetDonationOK() {
    bool b = dataDonationOK == 0 ? false : true;
    return b;
  }
  
  public static void SetFreeDialogShown(bool b) {
    dataFreeLevelDialogShown = b ? 1 : 0;
    WriteData();
  }
  
  public static bool GetFreeDialogShown() {
    bool b = dataFreeLevelDialogShown == 0 ? false : true;
    return b;
  }
  
  public static void SetDidntLike(bool b) {
    dataDidntLike = b ? 1 : 0;
    WriteData();
  }
  
  public static bool GetDidntLike() {
    bool b = dataDidntLike == 0 ? false : true;
    return b;
  }
  
  /// <summary>
  /// d is the level just won. Example: with max 5, winning 5 sets the max to 6 and returns true,
  /// while winning 3 returns false. Level 999 never raises the max; it increments the shuffle count
  /// and returns false.
  /// </summary>
  public static bool WinLevel(int d) {
  
    if(d+1 > dataMaxLevel && d != 999) {
      Debug.Log("Unlock level " + (d+1));
      dataMaxLevel = d+1;
      WriteData();
      return true;
    }
    
    if(d == 999) { //shuffle
      dataShuffleCount++;
      WriteData();
    }
    
    return false;
  }
  

}
