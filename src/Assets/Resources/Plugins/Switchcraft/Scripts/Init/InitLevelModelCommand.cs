/*
 * Fills the injected level model at startup from two JSON text assets under Resources: the
 * gameplay tutorial list and the level list. Execute loads the tutorials first and then the
 * levels. Each loader returns null when it catches a UnityException. Execute then puts an empty
 * tutorial list or a new Levels object in place of that null result.
 */
using System.Collections.Generic;
using PuzzleCore;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;

public class InitLevelModelCommand : BaseCommand
{
	[Inject] protected LevelModel _levelModel;
	[Inject] protected IConfigService configService;
	
	public void Execute()
	{
        GameplayTutorialsConfig tutorialsConfig = LoadTutorialList();
        _levelModel.tutorials = tutorialsConfig != null ? tutorialsConfig.tutorials : new List<GameplayTutorial>();
        _levelModel.levels = LoadLevels() ?? new Levels();
    }

	private GameplayTutorialsConfig LoadTutorialList()
	{
		GameplayTutorialsConfig config = null;

		try
		{
			var json = UnityEngine.Resources.Load<UnityEngine.TextAsset>("Levels/Tutorials/levels_tutorials").text;
			config = UnityEngine.JsonUtility.FromJson<GameplayTutorialsConfig>(json);
		}
		catch (UnityEngine.UnityException ex)
		{
			SBDebug.LogError("Can't parse chapter list\n" + ex, null);
		}

		return config;
	}

	private Levels LoadLevels()
	{
		return Load<Levels>("Levels/levels/_levellist");
	}

	/// <summary>
	/// Generic loader used by LoadLevels. When a UnityException is caught it returns default(T),
	/// which is null for a class type such as Levels.
	/// </summary>
	private T Load<T>(string path)
	{
		T data = default(T);

		try
		{
			var json = UnityEngine.Resources.Load<UnityEngine.TextAsset>(path).text;
			data = UnityEngine.JsonUtility.FromJson<T>(json);
		}
		catch (UnityEngine.UnityException ex)
		{
			SBDebug.LogError(string.Format("Can't parse to {0}\n{1}", typeof(T).Name, ex), null);
		}

		return data;
	}

}
