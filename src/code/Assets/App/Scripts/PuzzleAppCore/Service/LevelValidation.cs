/*
 * Collects info, warning and error messages from level validators in three separate buckets. Each
 * message is grouped under the source file, or failing that the type, of whoever called Info, Warn
 * or Error.
 */
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;

namespace PuzzleCore {
  public class LevelValidationResult {
    public Dictionary<string, List<string>> infos = new Dictionary<string, List<string>> ();
    public Dictionary<string, List<string>> warnings = new Dictionary<string, List<string>> ();
    public Dictionary<string, List<string>> errors = new Dictionary<string, List<string>> ();
    public bool hasInfos { get { return infos.Count > 0; } }
    public bool hasWarnings { get { return warnings.Count > 0; } }
    public bool hasErrors { get { return errors.Count > 0; } }

    public void Info(string message) {
      Add(infos, message);
    }

    public void Warn(string message) {
      Add(warnings, message);
    }

    public void Error(string message) {
      Add(errors, message);
    }

    void Add(Dictionary<string, List<string>> dict, string message) {
      // Frame 0 is Add, frame 1 is Info, Warn or Error, so frame 2 is the validator that reported
      // the message.
      StackFrame frame = new StackTrace ().GetFrame (2);
      // Without debug symbols the file name is null, so messages fall back to being grouped by the
      // calling method's type name.
      string source = frame.GetFileName () ?? frame.GetMethod ().DeclaringType.Name;
      List<string> list;
      // Example: two Warn calls from the same validator share one list, in the order they were
      // made.
      if (!dict.TryGetValue (source, out list)) {
        list = new List<string> ();
        dict [source] = list;
      }
      list.Add (message);
    }
  }
}
