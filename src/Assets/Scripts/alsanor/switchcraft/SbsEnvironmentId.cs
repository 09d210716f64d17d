/*
 * Wraps the environment id read from the Config/SbsEnvironmentId text resource; if that resource
 * is missing, reading its text throws and Load falls back to the CI id.
 */
using UnityEngine;

public class SbsEnvironmentId
{
	private const string PATH = "Config/SbsEnvironmentId";

	public string id;

	public SbsEnvironmentId()
	{

	}

	public SbsEnvironmentId(string id)
	{
		this.id = id;
	}

	public static SbsEnvironmentId Load()
	{
		TextAsset asset = Resources.Load<TextAsset>(PATH);
		
		try
		{
			return
				new SbsEnvironmentId
				{
					id = asset.text
				};
		}catch
		{
			return new SbsEnvironmentId(SbsEnvironment.ID_CI);
		}
	}

	public static void CreateAndSave(string id)
	{
	}

	public void Save()
	{
	}
}
