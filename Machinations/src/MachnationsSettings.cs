using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Machinations {
    /// <summary>
    /// Settings are kept as key=value lines in settings.txt in the working directory.
    /// </summary>
    public class MachnationsSettings {
        private bool m_autoSave;
        // The folder chosen in this session, which is written to the file but used from the next
        // start on.
        private string m_savedComponentPath;

        private const string SavePath = "settings.txt";
        public const string LastGraph = "lastGraph.xml";

        public MachnationsSettings() {
            // On first run the defaults are written at once: autosave on, and the current
            // ComponentsDirectory.
            if (!File.Exists(SavePath)) {
                m_autoSave = true;
                SaveSettings();
            }

            else {
                var lines = File.ReadAllLines(SavePath).ToList();
                lines.ForEach(line => {
                    // Only the text between the first and second '=' is used as the value.
                    var atoms = line.Split('=');
                    switch (atoms[0]) {
                        case "autosave":
                            m_autoSave = bool.Parse(atoms[1]);
                            break;
                        case "componentPath":
                            MachinationsVariables.ComponentsDirectory = atoms[1];
                            break;
                        // Any other key, including an empty line, throws, so a hand-edited file
                        // with extra lines stops start-up.
                        default:
                            throw new NotImplementedException("unknown settings");
                    }
                });
            }
        }

        public bool AutoSave {
            get { return m_autoSave; }
            // Every change is written to the file immediately.
            set {
                m_autoSave = value;
                SaveSettings();
            }
        }

        public string ComponentPath => MachinationsVariables.ComponentsDirectory;

        public void SaveComponentPath(string newPath) {
            // The new path is written to the file but not used in memory, so the change only
            // takes effect on next start.
            m_savedComponentPath = newPath;
            SaveSettings();
        }

        private void SaveSettings() {
            var lines = new List<string>() {
                "autosave=" + m_autoSave,
                "componentPath=" + (m_savedComponentPath ?? MachinationsVariables.ComponentsDirectory)
            };
            File.WriteAllLines(SavePath, lines);
        }
    }
}
