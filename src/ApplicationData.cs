/*
 * Exposes saved game settings and player data as properties over Unity PlayerPrefs on a singleton.
 * Each getter writes a default and saves when its key is absent, then reads the stored value, so
 * the first read of a property creates its key. Each setter writes the value and calls
 * PlayerPrefs.Save at once, so no separate save step is needed. Most keys equal the property name;
 * Version and the sixth and seventh interactive-ad flags use different keys.
 */
using UnityEngine;
using SimpleJSON;

public class ApplicationData : Singleton<ApplicationData>
{
	/// <summary>
	/// Static, so it can be read without the singleton instance.
	/// </summary>
	public static string packageName = "com.example.bwdtforunity";

	#region 广告是否显示信息
	/// <summary>
	/// Defaults to 1 on first read; the setter stores any int, not only 0 or 1.
	/// </summary>
	public int Check
	{
		get
		{
			if (!PlayerPrefs.HasKey("Check"))
			{
				PlayerPrefs.SetInt("Check", 1);
				PlayerPrefs.Save();
			}
			return PlayerPrefs.GetInt("Check");
		}
		set
		{
			PlayerPrefs.SetInt("Check", value);
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Same default of 1 as Check, under its own key.
	/// </summary>
	public int Check1
	{
		get
		{
			if (!PlayerPrefs.HasKey("Check1"))
			{
				PlayerPrefs.SetInt("Check1", 1);
				PlayerPrefs.Save();
			}
			return PlayerPrefs.GetInt("Check1");
		}
		set
		{
			PlayerPrefs.SetInt("Check1", value);
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Also defaults to 1; Check, Check1 and Check2 are separate keys.
	/// </summary>
	public int Check2
	{
		get
		{
			if (!PlayerPrefs.HasKey("Check2"))
			{
				PlayerPrefs.SetInt("Check2", 1);
				PlayerPrefs.Save();
			}
			return PlayerPrefs.GetInt("Check2");
		}
		set
		{
			PlayerPrefs.SetInt("Check2", value);
			PlayerPrefs.Save();
		}
	}
	#endregion

	#region 用户登录基本信息
	/// <summary>
	/// Stored under the key "Vision". This value is also sent as the version header when no native
	/// headers are set; it defaults to "301".
	/// </summary>
	public string Version
	{
		get
		{
			if (!PlayerPrefs.HasKey("Vision"))
			{
				PlayerPrefs.SetString("Vision", "301");
				PlayerPrefs.Save();
			}
			return PlayerPrefs.GetString("Vision");
		}
		set
		{
			PlayerPrefs.SetString("Vision", value);
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Defaults to 0. Because the getter writes the default, HasKey is true after the first read
	/// even if the setter was never called.
	/// </summary>
	public int isLogin
	{
		get
		{
			if (!PlayerPrefs.HasKey("isLogin"))
			{
				PlayerPrefs.SetInt("isLogin", 0);
				PlayerPrefs.Save();
			}
			return PlayerPrefs.GetInt("isLogin");
		}
		set
		{
			PlayerPrefs.SetInt("isLogin", value);
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Starts at 1, not 0, when the key is missing.
	/// </summary>
	public int UserCount
	{
		get
		{
			if (!PlayerPrefs.HasKey("UserCount"))
			{
				PlayerPrefs.SetInt("UserCount", 1);
				PlayerPrefs.Save();
			}
			return PlayerPrefs.GetInt("UserCount");
		}
		set
		{
			PlayerPrefs.SetInt("UserCount", value);
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Stored with SetFloat and read with GetFloat; defaults to 0.
	/// </summary>
	public float Time
	{
		get
		{
			if (!PlayerPrefs.HasKey("Time"))
			{
				PlayerPrefs.SetFloat("Time", 0);
				PlayerPrefs.Save();
			}
			return PlayerPrefs.GetFloat("Time");
		}
		set
		{
			PlayerPrefs.SetFloat("Time", value);
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Written as null when absent; NAME and AVATAR_URL use the same default.
	/// </summary>
	public string UID
	{
		get
		{
			if (!PlayerPrefs.HasKey("UID"))
			{
				PlayerPrefs.SetString("UID", null);
				PlayerPrefs.Save();
			}
			return PlayerPrefs.GetString("UID");
		}
		set
		{
			PlayerPrefs.SetString("UID", value);
			PlayerPrefs.Save();
		}
	}

	public string NAME
	{
		get
		{
			if (!PlayerPrefs.HasKey("NAME"))
			{
				PlayerPrefs.SetString("NAME", null);
				PlayerPrefs.Save();
			}
			return PlayerPrefs.GetString("NAME");
		}
		set
		{
			PlayerPrefs.SetString("NAME", value);
			PlayerPrefs.Save();
		}
	}

	public string AVATAR_URL
	{
		get
		{
			if (!PlayerPrefs.HasKey("AVATAR_URL"))
			{
				PlayerPrefs.SetString("AVATAR_URL", null);
				PlayerPrefs.Save();
			}
			return PlayerPrefs.GetString("AVATAR_URL");
		}
		set
		{
			PlayerPrefs.SetString("AVATAR_URL", value);
			PlayerPrefs.Save();
		}
	}

    /// <summary>
    /// Defaults to 0. Every set calls PlayerPrefs.Save, so frequent updates each save to disk.
    /// </summary>
    public int SCORE
    {
        get
        {
            if (!PlayerPrefs.HasKey("SCORE"))
            {
                PlayerPrefs.SetInt("SCORE", 0);
                PlayerPrefs.Save();
            }
            return PlayerPrefs.GetInt("SCORE");
        }
        set
        {
            PlayerPrefs.SetInt("SCORE", value);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Defaults to 0, like SCORE and FRUITCOUNT.
    /// </summary>
    public int COIN
    {
        get
        {
            if (!PlayerPrefs.HasKey("COIN"))
            {
                PlayerPrefs.SetInt("COIN", 0);
                PlayerPrefs.Save();
            }
            return PlayerPrefs.GetInt("COIN");
        }
        set
        {
            PlayerPrefs.SetInt("COIN", value);
            PlayerPrefs.Save();
        }
    }

	public int FRUITCOUNT
	{
		get
		{
			if (!PlayerPrefs.HasKey("FRUITCOUNT"))
			{
				PlayerPrefs.SetInt("FRUITCOUNT", 0);
				PlayerPrefs.Save();
			}
			return PlayerPrefs.GetInt("FRUITCOUNT");
		}
		set
		{
			PlayerPrefs.SetInt("FRUITCOUNT", value);
			PlayerPrefs.Save();
		}
	}

    //当前关卡
    public int CURRENT_LEVEL
    {
        // Starts at 1 when the key is missing, so the first level is 1 rather than 0.
        get
        {
            if (!PlayerPrefs.HasKey("CURRENT_LEVEL"))
            {
				PlayerPrefs.SetInt("CURRENT_LEVEL", 1);
                PlayerPrefs.Save();
            }
            return PlayerPrefs.GetInt("CURRENT_LEVEL");
        }
        set
        {
            PlayerPrefs.SetInt("CURRENT_LEVEL", value);
            PlayerPrefs.Save();
        }
    }
   
	//是否第一次登陆 0-第一次  1-是
	public int isFirstLogin
	{
		// A missing key reads as 0, the value the comment above gives for a first login.
		get
		{
			if (!PlayerPrefs.HasKey("isFirstLogin"))
			{
				PlayerPrefs.SetInt("isFirstLogin", 0);
				PlayerPrefs.Save();
			}
			return PlayerPrefs.GetInt("isFirstLogin");
		}
		set
		{
			PlayerPrefs.SetInt("isFirstLogin", value);
			PlayerPrefs.Save();
		}
	}
    #endregion

    #region 户外活动
    /// <summary>
    /// Defaults to 0.
    /// </summary>
    public int isOpen
    {
        get
        {
            if (!PlayerPrefs.HasKey("isOpen"))
            {
                PlayerPrefs.SetInt("isOpen", 0);
                PlayerPrefs.Save();
            }
            return PlayerPrefs.GetInt("isOpen");
        }
        set
        {
            PlayerPrefs.SetInt("isOpen", value);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Float that defaults to 10 when the key is missing.
    /// </summary>
    public float RedBagTime
    {
        get
        {
            if (!PlayerPrefs.HasKey("RedBagTime"))
            {
                PlayerPrefs.SetFloat("RedBagTime", 10);
                PlayerPrefs.Save();
            }
            return PlayerPrefs.GetFloat("RedBagTime");
        }
        set
        {
            PlayerPrefs.SetFloat("RedBagTime", value);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Stored as an int, unlike RedBagTime and tenBagTime, and defaults to 0.
    /// </summary>
    public int homePanelShowTime
    {
        get
        {
            if (!PlayerPrefs.HasKey("homePanelShowTime"))
            {
                PlayerPrefs.SetInt("homePanelShowTime", 0);
                PlayerPrefs.Save();
            }
            return PlayerPrefs.GetInt("homePanelShowTime");
        }
        set
        {
            PlayerPrefs.SetInt("homePanelShowTime", value);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Defaults to 1, not 0.
    /// </summary>
    public int tenBagStates
    {
        get
        {
            if (!PlayerPrefs.HasKey("tenBagStates"))
            {
                PlayerPrefs.SetInt("tenBagStates", 1);
                PlayerPrefs.Save();
            }
            return PlayerPrefs.GetInt("tenBagStates");
        }
        set
        {
            PlayerPrefs.SetInt("tenBagStates", value);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Float that defaults to 100.
    /// </summary>
    public float tenBagTime
    {
        get
        {
            if (!PlayerPrefs.HasKey("tenBagTime"))
            {
                PlayerPrefs.SetFloat("tenBagTime", 100);
                PlayerPrefs.Save();
            }
            return PlayerPrefs.GetFloat("tenBagTime");
        }
        set
        {
            PlayerPrefs.SetFloat("tenBagTime", value);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// ShowInteractiveAD through ShowInteractiveAD5 all default to 0 and use keys equal to their
    /// property names.
    /// </summary>
    public int ShowInteractiveAD
    {
        get
        {
            if (!PlayerPrefs.HasKey("ShowInteractiveAD"))
            {
                PlayerPrefs.SetInt("ShowInteractiveAD", 0);
                PlayerPrefs.Save();
            }
            return PlayerPrefs.GetInt("ShowInteractiveAD");
        }
        set
        {
            PlayerPrefs.SetInt("ShowInteractiveAD", value);
            PlayerPrefs.Save();
        }
    }

    public int ShowInteractiveAD1
    {
        get
        {
            if (!PlayerPrefs.HasKey("ShowInteractiveAD1"))
            {
                PlayerPrefs.SetInt("ShowInteractiveAD1", 0);
                PlayerPrefs.Save();
            }
            return PlayerPrefs.GetInt("ShowInteractiveAD1");
        }
        set
        {
            PlayerPrefs.SetInt("ShowInteractiveAD1", value);
            PlayerPrefs.Save();
        }
    }

    public int ShowInteractiveAD2
    {
        get
        {
            if (!PlayerPrefs.HasKey("ShowInteractiveAD2"))
            {
                PlayerPrefs.SetInt("ShowInteractiveAD2", 0);
                PlayerPrefs.Save();
            }
            return PlayerPrefs.GetInt("ShowInteractiveAD2");
        }
        set
        {
            PlayerPrefs.SetInt("ShowInteractiveAD2", value);
            PlayerPrefs.Save();
        }
    }

    public int ShowInteractiveAD3
    {
        get
        {
            if (!PlayerPrefs.HasKey("ShowInteractiveAD3"))
            {
                PlayerPrefs.SetInt("ShowInteractiveAD3", 0);
                PlayerPrefs.Save();
            }
            return PlayerPrefs.GetInt("ShowInteractiveAD3");
        }
        set
        {
            PlayerPrefs.SetInt("ShowInteractiveAD3", value);
            PlayerPrefs.Save();
        }
    }

    public int ShowInteractiveAD4
    {
        get
        {
            if (!PlayerPrefs.HasKey("ShowInteractiveAD4"))
            {
                PlayerPrefs.SetInt("ShowInteractiveAD4", 0);
                PlayerPrefs.Save();
            }
            return PlayerPrefs.GetInt("ShowInteractiveAD4");
        }
        set
        {
            PlayerPrefs.SetInt("ShowInteractiveAD4", value);
            PlayerPrefs.Save();
        }
    }

    public int ShowInteractiveAD5
    {
        get
        {
            if (!PlayerPrefs.HasKey("ShowInteractiveAD5"))
            {
                PlayerPrefs.SetInt("ShowInteractiveAD5", 0);
                PlayerPrefs.Save();
            }
            return PlayerPrefs.GetInt("ShowInteractiveAD5");
        }
        set
        {
            PlayerPrefs.SetInt("ShowInteractiveAD5", value);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Changing this key would make values already saved read back as the default 0.
    /// </summary>
    public int ShowInteractiveAD6
    {
        get
        {
            if (!PlayerPrefs.HasKey("ShowInteractiveA6"))
            {
                PlayerPrefs.SetInt("ShowInteractiveA6", 0);
                PlayerPrefs.Save();
            }
            return PlayerPrefs.GetInt("ShowInteractiveA6");
        }
        set
        {
            PlayerPrefs.SetInt("ShowInteractiveA6", value);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// The key here is "ShowInteractiveA7", as with ShowInteractiveAD6, so values already saved on
    /// devices stay readable.
    /// </summary>
    public int ShowInteractiveAD7
    {
        get
        {
            if (!PlayerPrefs.HasKey("ShowInteractiveA7"))
            {
                PlayerPrefs.SetInt("ShowInteractiveA7", 0);
                PlayerPrefs.Save();
            }
            return PlayerPrefs.GetInt("ShowInteractiveA7");
        }
        set
        {
            PlayerPrefs.SetInt("ShowInteractiveA7", value);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Defaults to 0 under its own key.
    /// </summary>
    public int ShowManyRedBag
    {
        get
        {
            if (!PlayerPrefs.HasKey("ShowManyRedBag"))
            {
                PlayerPrefs.SetInt("ShowManyRedBag", 0);
                PlayerPrefs.Save();
            }
            return PlayerPrefs.GetInt("ShowManyRedBag");
        }
        set
        {
            PlayerPrefs.SetInt("ShowManyRedBag", value);
            PlayerPrefs.Save();
        }
    }
    #endregion
}
