/*
 * Lazily created singleton that reads newline-separated name lists from text resources named after
 * each `NameType`, normalizing each entry to a capitalized word. `Load` must run before the
 * lookups find any list. `GetRandomName` assembles Roman names from the praenomen, nomen and
 * cognomen lists, or picks one entry directly for other types.
 */
using UnityEngine;
using System.Collections.Generic;

public class NameManager
{
	private static NameManager inst = null;
	public static NameManager Instance
	{
		get
		{
			if (inst == null)
			{
				inst = new NameManager();
			}
			return inst;
		}
	}

	private bool isLoaded;
    /// <summary>
    /// One list per name type, filled only by `Load`.
    /// </summary>
    private Dictionary<NameType, List<string>> names = new Dictionary<NameType, List<string>>();

    public NameManager()
    {
    }

	public bool IsLoaded { get { return isLoaded; } }

	public void Load()
	{
		// Tries the first ten `NameType` values, loading resources under "Names/" plus the enum
		// name. Missing files are skipped.
		for (int i = 0; i < 10; i++)
		{
			Object nameFile = Resources.Load("Names/" + ((NameType)i).ToString());
		
			if (nameFile != null)
			{
				Debug.Log("Loaded names " + ((NameType)i).ToString());
				List<string> newNameList = new List<string>();
				TextAsset namesText = (TextAsset)nameFile;
				using (System.IO.StringReader reader = new System.IO.StringReader(namesText.text))
            	{
            	    string line = reader.ReadLine();
            	    while (line != null)
           	     	{
						// Empty lines are dropped.
						if (line.Length > 0)
						{
							// Capitalizes the first letter: "MARCUS" becomes "marcus", then
							// "Mmarcus", and removing index 1 leaves "Marcus".
							line = line.ToLower();
							line = line.Insert(0, char.ToUpper(line[0]).ToString());
							line = line.Remove(1, 1);

							newNameList.Add(line);
						}
						line = reader.ReadLine();
					}
				}

				// Replaces any list loaded before for this type.
				this.names[(NameType)i] = newNameList;
			}
		}

		// Set even when no file was found.
		this.isLoaded = true;
	}

    public List<string> GetNames(NameType nameType)
    {
        List<string> nameList = null;
        this.names.TryGetValue(nameType, out nameList);
        // Returns null for a type with no loaded list.
        return nameList;
    }

	public string GetRandomName(NameType nameType, bool generateTriaNomina = false)
	{
		// The three-part name requires all three Roman lists. If any is missing, it falls through
		// to the fallback rather than the two-part form.
		if (nameType == NameType.Roman && generateTriaNomina)
		{
			List<string> praenomen;
			List<string> nomen;
			List<string> cognomen;

			if (this.names.TryGetValue(NameType.RomanPraenomen, out praenomen) && this.names.TryGetValue(NameType.RomanNomen, out nomen) && this.names.TryGetValue(NameType.RomanCognomen, out cognomen))
			{
				return praenomen[Random.Range(0, praenomen.Count)] + " " + nomen[Random.Range(0, nomen.Count)] + " " + cognomen[Random.Range(0, cognomen.Count)];
			}
		}
		else if (nameType == NameType.Roman && !generateTriaNomina)
		{
			List<string> nomen;
			List<string> cognomen;

			if (this.names.TryGetValue(NameType.RomanNomen, out nomen) && this.names.TryGetValue(NameType.RomanCognomen, out cognomen))
			{
				return nomen[Random.Range(0, nomen.Count)] + " " + cognomen[Random.Range(0, cognomen.Count)];
			}
		}
		else
		{
			List<string> nameList;
			if (this.names.TryGetValue(nameType, out nameList))
			{
				return nameList[Random.Range(0, nameList.Count)];
			}
		}

		// Fallback when the needed lists are not loaded.
		return "Bob";
	}
}
