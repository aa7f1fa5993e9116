/*
 * Converts plain-text string files into assembler source made of .byte lists. It uses a character
 * table read from charmap.tbl in the working directory or, when that file is absent, a small
 * built-in table. The constructor builds both lookup tables, so ConvertFile can run straight after
 * construction. ConvertFile walks the input line by line: include lines load defines, conditional
 * lines decide which later lines are skipped, a header sets MAX_LENGTH and FILL_FF, and each line
 * under an #org @label becomes one 0xFF-terminated byte string through ProcessString. The result
 * is written beside the input with a .s extension.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace CFRU_Tool
{
	public class StringConverter
	{
		private readonly string charMapPath;
		/// <summary>
		/// Also the base directory for paths named in #include lines.
		/// </summary>
		private readonly string workingDirectory;
		/// <summary>
		/// Maps text sequences to the bytes they emit; ProcessString only tries keys of one to
		/// three characters, and escape keys of a backslash plus one character.
		/// </summary>
		private Dictionary<string, byte[]> charMapDict;
		/// <summary>
		/// Names written inside square brackets in a string, mapped to fixed byte sequences of one
		/// to three bytes.
		/// </summary>
		private Dictionary<string, byte[]> specialBuffers;
		
		public StringConverter(string workingDir)
		{
			workingDirectory = workingDir;
			charMapPath = Path.Combine(workingDirectory, "charmap.tbl");
			InitializeSpecialBuffers();
			LoadCharMap();
		}
		
		private void InitializeSpecialBuffers()
		{
			// Keys use the default case-sensitive comparer, so [player] does not match PLAYER and
			// falls through to the two-hex-digit or zero path in ProcessString.
			specialBuffers = new Dictionary<string, byte[]>
			{
				{ ".", new byte[] { 176 } },
				{ "BUFFER", new byte[] { 253 } },
				{ "ATTACKER", new byte[] { 253, 15 } },
				{ "TARGET", new byte[] { 253, 16 } },
				{ "EFFECT_BANK", new byte[] { 253, 17 } },
				{ "SCRIPTING_BANK", new byte[] { 253, 19 } },
				{ "CURRENT_MOVE", new byte[] { 253, 20 } },
				{ "LAST_ITEM", new byte[] { 253, 22 } },
				{ "LAST_ABILITY", new byte[] { 253, 23 } },
				{ "ATTACKER_ABILITY", new byte[] { 253, 24 } },
				{ "TARGET_ABILITY", new byte[] { 253, 25 } },
				{ "SCRIPTING_BANK_ABILITY", new byte[] { 253, 26 } },
				{ "TRAINER1_CLASS", new byte[] { 253, 28 } },
				{ "TRAINER1_NAME", new byte[] { 253, 29 } },
				{ "PLAYER_NAME", new byte[] { 253, 35 } },
				{ "TARGET_NAME", new byte[] { 253, 59 } },
				{ "TARGET_PARTNER_NAME", new byte[] { 253, 60 } },
				{ "DEF_PREFIX_5", new byte[] { 253, 61 } },
				{ "PLAYER", new byte[] { 253, 1 } },
				{ "BUFFER1", new byte[] { 253, 2 } },
				{ "BUFFER2", new byte[] { 253, 3 } },
				{ "BUFFER3", new byte[] { 253, 4 } },
				{ "RIVAL", new byte[] { 253, 6 } },
				{ "WHITE", new byte[] { 252, 1, 1 } },
				{ "BLACK", new byte[] { 252, 1, 2 } },
				{ "GRAY", new byte[] { 252, 1, 3 } },
				{ "RED", new byte[] { 252, 1, 4 } },
				{ "ORANGE", new byte[] { 252, 1, 5 } },
				{ "GREEN", new byte[] { 252, 1, 6 } },
				{ "LIGHT_GREEN", new byte[] { 252, 1, 7 } },
				{ "BLUE", new byte[] { 252, 1, 8 } },
				{ "LIGHT_BLUE", new byte[] { 252, 1, 9 } },
				{ "MAIN_COLOUR", new byte[] { 252, 1 } },
				{ "SHADOW_COLOUR", new byte[] { 252, 3 } },
				{ "ARROW_UP", new byte[] { 121 } },
				{ "ARROW_DOWN", new byte[] { 122 } },
				{ "ARROW_LEFT", new byte[] { 123 } },
				{ "ARROW_RIGHT", new byte[] { 124 } },
				{ "SHRINK", new byte[] { 252, 6, 0 } },
				{ "PAUSE", new byte[] { 252, 8 } },
				{ "PAUSE_UNTIL_PRESS", new byte[] { 252, 9 } },
				{ "PLAY_BGM", new byte[] { 252, 11 } },
				{ "ESCAPE", new byte[] { 252, 12 } },
				{ "SHIFT_TEXT", new byte[] { 252, 13 } },
				{ "PLAY_SE", new byte[] { 252, 16 } },
				{ "CLEAR", new byte[] { 252, 17 } },
				{ "SKIP", new byte[] { 252, 18 } },
				{ "ALIGN", new byte[] { 252, 19 } },
				{ "MIN_LETTER_SPACING", new byte[] { 252, 20 } },
				{ "PAUSE_MUSIC", new byte[] { 252, 23 } },
				{ "RESUME_MUSIC", new byte[] { 252, 24 } },
				{ "A_BUTTON", new byte[] { 248, 0 } },
				{ "B_BUTTON", new byte[] { 248, 1 } },
				{ "L_BUTTON", new byte[] { 248, 2 } },
				{ "R_BUTTON", new byte[] { 248, 3 } },
				{ "START_BUTTON", new byte[] { 248, 4 } },
				{ "SELECT_BUTTON", new byte[] { 248, 5 } },
				{ "DPAD_UP", new byte[] { 248, 6 } },
				{ "DPAD_DOWN", new byte[] { 248, 7 } },
				{ "DPAD_LEFT", new byte[] { 248, 8 } },
				{ "DPAD_RIGHT", new byte[] { 248, 9 } },
				{ "DPAD_UP_DOWN", new byte[] { 248, 10 } },
				{ "DPAD_LEFT_RIGHT", new byte[] { 248, 11 } },
				{ "DPAD", new byte[] { 248, 12 } }
			};
		}
		
		private void LoadCharMap()
		{
			// Each call starts a fresh table. Every blank line and every line beginning with /FF
			// is ignored. Any other line needs exactly one '=': left of it are space-separated hex
			// bytes, right of it is the trimmed key text. For example, "FC 01=X" maps X to {0xFC,
			// 0x01}. A later duplicate key overwrites an earlier one, and a bad hex byte throws
			// out of the constructor.
			charMapDict = new Dictionary<string, byte[]>();
			if (!File.Exists(charMapPath))
			{
				// The built-in table already maps a space, so returning early skips nothing it
				// needs.
				CreateDefaultCharMap();
				return;
			}
			
			var lines = File.ReadAllLines(charMapPath, Encoding.UTF8);
			foreach (var line in lines)
			{
				if (string.IsNullOrWhiteSpace(line) || line.StartsWith("/FF"))
					continue;
					
				var parts = line.Split('=');
				if (parts.Length == 2)
				{
					var bytesStr = parts[0].Trim().Split(' ');
					var str = parts[1].Trim();
					
					if (bytesStr.Length > 1)
					{
						byte[] value = new byte[bytesStr.Length];
						for (int i = 0; i < bytesStr.Length; i++)
						{
							value[i] = Convert.ToByte(bytesStr[i], 16);
						}
						charMapDict[str] = value;
					}
					else
					{
						charMapDict[str] = new byte[] { Convert.ToByte(bytesStr[0], 16) };
					}
				}
			}
			// Trimming the key side means no file line can produce a " " key, so a space is set
			// here to a single zero byte, replacing any file entry.
			charMapDict[" "] = new byte[1];
		}
		
		private void CreateDefaultCharMap()
		{
			// Create basic charmap
			for (char c = 'A'; c <= 'Z'; c++)
			{
				// For example, 'C' maps to 0xBB + 2 = 0xBD, and '9' below maps to 0xA1 + 9 = 0xAA.
				charMapDict[c.ToString()] = new byte[] { (byte)(0xBB + (c - 'A')) };
			}
			for (char c = 'a'; c <= 'z'; c++)
			{
				charMapDict[c.ToString()] = new byte[] { (byte)(0xD5 + (c - 'a')) };
			}
			for (char c = '0'; c <= '9'; c++)
			{
				charMapDict[c.ToString()] = new byte[] { (byte)(0xA1 + (c - '0')) };
			}
			charMapDict[" "] = new byte[] { 0x00 };
			charMapDict["."] = new byte[] { 0xAD };
			charMapDict[","] = new byte[] { 0xB8 };
			charMapDict["!"] = new byte[] { 0xAB };
			charMapDict["?"] = new byte[] { 0xAC };
			charMapDict["'"] = new byte[] { 0xB4 };
			charMapDict["-"] = new byte[] { 0xAE };
			charMapDict["\""] = new byte[] { 0xB1 };
			// These keys are two characters, a backslash and a letter, matching the escapeSeq that
			// ProcessString builds from a backslash in the text.
			charMapDict["\\n"] = new byte[] { 0xFE };
			charMapDict["\\l"] = new byte[] { 0xFA };
			charMapDict["\\p"] = new byte[] { 0xFB };
		}
		
		public void ConvertFile(string fileName)
		{
			// Section 0 takes header settings until the first #org @label. After that, in section
			// 1, every other line is queued in stringLines and flushed when the next label or the
			// end of the file is reached, so each string lands under the label before it. Defines
			// and open conditionals last only for this call.
			var output = new StringBuilder();
			output.AppendLine(".thumb");
			output.AppendLine(".text");
			output.AppendLine(".align 2");
			output.AppendLine();
			
			int maxLength = 0;
			bool fillWithFF = false;
			int section = 0;
			int currentLine = 0;
			var definesDict = new Dictionary<string, object>();
			var conditionals = new List<Tuple<string, bool>>();
			string currentString = "";
			var stringLines = new List<string>();
			
			var lines = File.ReadAllLines(fileName, Encoding.UTF8);
			foreach (var line in lines)
			{
				currentLine++;
				var cleanLine = line.TrimEnd('\r', '\n');
				
				// The untrimmed line is passed here, so an #include line is recognised only at
				// column 0. Such a line is consumed whether or not its file loads.
				if (TryProcessFileInclusion(cleanLine, definesDict))
					continue;
					
				// Returns true both for directive lines and for lines excluded by the open
				// conditions, so either kind goes no further.
				if (TryProcessConditionalCompilation(cleanLine, definesDict, conditionals))
					continue;
				
				var trimmed = cleanLine.Trim();
				if (string.IsNullOrEmpty(trimmed) || trimmed.StartsWith("//"))
					continue;
					
				if (section == 0) // Getting constants
				{
					// "#org @" is six characters long, so Substring(6) yields the label, as in
					// "#ORG @Hello" giving Hello. The match ignores case, and the length check
					// requires a non-empty label.
					if (trimmed.ToUpper().StartsWith("#ORG @") && trimmed.Length > 6)
					{
						currentString = trimmed.Substring(6);
						output.AppendLine(".global " + currentString);
						output.AppendLine(currentString + ":");
						section = 1;
					}
					else if (trimmed.Contains("MAX_LENGTH") && trimmed.Contains("="))
					{
						try
						{
							// For example, "MAX_LENGTH = 12" gives 12. A parse failure returns
							// before anything is written, so no .s file is produced.
							maxLength = int.Parse(trimmed.Split('=')[1].Trim());
						}
						catch
						{
							Console.WriteLine($"Error reading max length on line {currentLine} in file: '{fileName}'");
							return;
						}
					}
					else if (trimmed.Contains("FILL_FF") && trimmed.Contains("="))
					{
						try
						{
							// bool.Parse accepts true or false in any letter case; anything else
							// aborts the same way.
							fillWithFF = bool.Parse(trimmed.Split('=')[1].Trim());
						}
						catch
						{
							Console.WriteLine($"Error reading FF fill on line {currentLine} in file: '{fileName}'");
							return;
						}
					}
					else
					{
						// Other header lines only print a warning and are otherwise ignored.
						Console.WriteLine($"Warning! Error on line {currentLine} in file: '{fileName}'");
					}
				}
				else if (section == 1) // Getting strings
				{
					if (trimmed.ToUpper().StartsWith("#ORG @") && trimmed.Length > 6)
					{
						// Flushes the previous label's strings before this label starts. Each
						// queued line becomes its own .byte list, followed by the 0xFF terminator
						// and a blank line.
						foreach (var sLine in stringLines)
						{
							output.Append(ProcessString(sLine, currentLine, maxLength, fillWithFF));
							output.AppendLine("0xFF");
							output.AppendLine();
						}
						stringLines.Clear();
						currentString = trimmed.Substring(6);
						output.AppendLine(".global " + currentString);
						output.AppendLine(currentString + ":");
					}
					else
					{
						// The untrimmed line is queued, so its leading spaces are encoded as
						// characters.
						stringLines.Add(cleanLine);
					}
				}
			}
			
			// Strings after the last label are flushed here; without this step the final label
			// would be left with no data.
			if (stringLines.Count > 0)
			{
				foreach (var sLine in stringLines)
				{
					output.Append(ProcessString(sLine, currentLine, maxLength, fillWithFF));
					output.AppendLine("0xFF");
					output.AppendLine();
				}
			}
			
			// Only the extension is replaced, not a ".string" elsewhere in the path.
			File.WriteAllText(Path.ChangeExtension(fileName, ".s"), output.ToString());
		}
		
		private string ProcessString(string input, int lineNum, int maxLength, bool fillWithFF)
		{
			// Encodes the line with a three-state scan: text inside brackets, the single character
			// after a backslash, or a plain character matched against charMapDict. Every unknown
			// item emits one zero byte. With the built-in table, "Hi[PLAYER]\n" gives 0xC2, 0xDD,
			// 0xFD, 0x01, 0xFE. Scanning stops once maxLength bytes exist, where 0 means no limit.
			// A multi-byte entry is added whole, so the count can pass maxLength: with maxLength 3
			// and two bytes already present, [PLAYER] brings the count to 4.
			var output = new StringBuilder();
			output.Append(".byte ");
			var bytes = new List<byte>();
			
			int position = 0;
			bool inBuffer = false;
			bool inEscape = false;
			string currentBuffer = "";
			
			while (position < input.Length && (maxLength == 0 || bytes.Count < maxLength))
			{
				if (inBuffer)
				{
					// A '[' that is never closed keeps collecting until the input ends, and its
					// contents add no bytes.
					if (input[position] == ']')
					{
						inBuffer = false;
						// Named tokens are tried first, then exactly two hex digits, so [1F] gives
						// 0x1F; any other bracket text gives 0.
						if (specialBuffers.ContainsKey(currentBuffer))
						{
							bytes.AddRange(specialBuffers[currentBuffer]);
						}
						else if (currentBuffer.Length == 2)
						{
							byte byteValue;
							if (byte.TryParse(currentBuffer, System.Globalization.NumberStyles.HexNumber, null, out byteValue))
							{
								bytes.Add(byteValue);
							}
							else
							{
								bytes.Add(0);
							}
						}
						else
						{
							bytes.Add(0);
						}
						currentBuffer = "";
					}
					else
					{
						currentBuffer += input[position];
					}
				}
				else if (inEscape)
				{
					inEscape = false;
					// A backslash at the very end of the input adds nothing, because the loop ends
					// before the next character is read.
					var escapeSeq = "\\" + input[position];
					if (charMapDict.ContainsKey(escapeSeq))
					{
						bytes.AddRange(charMapDict[escapeSeq]);
					}
					else
					{
						bytes.Add(0);
					}
				}
				else if (input[position] == '[')
				{
					inBuffer = true;
				}
				else if (input[position] == '\\')
				{
					inEscape = true;
				}
				else
				{
					// Try to match longest possible sequence (up to 3 chars for multi-byte chars)
					string matchedChar = null;
					// Longest match first: if the table holds both "..." and ".", then "..." wins
					// and three characters are consumed.
					for (int len = 3; len > 0; len--)
					{
						if (position + len <= input.Length)
						{
							var substr = input.Substring(position, len);
							if (charMapDict.ContainsKey(substr))
							{
								matchedChar = substr;
								break;
							}
						}
					}
					
					if (matchedChar != null)
					{
						bytes.AddRange(charMapDict[matchedChar]);
						// Skips the extra matched characters here, since the position++ below adds
						// the last one.
						position += matchedChar.Length - 1;
					}
					else
					{
						bytes.Add(0);
					}
				}
				position++;
			}
			
			// Padding happens only when both settings are set. For example, maxLength 5 with three
			// bytes adds two 0xFF, and the caller's terminator brings the total to six bytes.
			if (fillWithFF && maxLength > 0)
			{
				while (bytes.Count < maxLength)
				{
					bytes.Add(0xFF);
				}
			}
			
			// Format bytes
			for (int i = 0; i < bytes.Count; i++)
			{
				output.Append(string.Format("0x{0:X2}", bytes[i]));
				if (i < bytes.Count - 1)
					output.Append(", ");
			}
			// The trailing separator after any byte lets the caller append the 0xFF terminator to
			// the same .byte list.
			if (bytes.Count > 0)
				output.Append(", ");
			
			return output.ToString();
		}
		
		private bool TryProcessFileInclusion(string line, Dictionary<string, object> definesDict)
		{
			// Returns true for any line starting with #include followed by a quote, even when the
			// file is missing or reading it fails. Defines from several includes accumulate, and
			// later ones overwrite earlier ones.
			if (line.StartsWith("#include \""))
			{
				try
				{
					// The path between the first pair of quotes is resolved against workingDirectory.
					// Only column-0 "#define" lines are read, and the value is the third token, or
					// true when none is given.
					var filePath = Path.Combine(workingDirectory, line.Split('"')[1].Trim());
					if (File.Exists(filePath))
					{
						var defineFileLines = File.ReadAllLines(filePath);
						foreach (var defineLine in defineFileLines)
						{
							if (defineLine.StartsWith("#define "))
							{
								try
								{
									var parts = defineLine.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
									if (parts.Length >= 2)
									{
										var key = parts[1];
										// A comment in third position counts as no value: "#define
										// BAZ // x" stores true. Conditionals only test whether a
										// key is present.
										var value = parts.Length > 2 && !parts[2].StartsWith("//") && !parts[2].StartsWith("/*") 
											? parts[2] as object 
											: true;
										definesDict[key] = value;
									}
								}
								catch
								{
									// Ignore malformed defines
								}
							}
						}
					}
					else
					{
						Console.WriteLine($"Error: include file '{filePath}' not found");
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine($"Error reading include '{line}': {ex.Message}");
				}
				return true;
			}
			return false;
		}
		
		private bool TryProcessConditionalCompilation(string line, Dictionary<string, object> definesDict, List<Tuple<string, bool>> conditionals)
		{
			// The conditionals list works as a stack with the innermost condition at index 0.
			// Item2 is true for #ifdef and false for #ifndef. Directive names are matched ignoring
			// case; keys are kept as written. Directive lines are consumed even inside a skipped
			// region, so nesting stays balanced. An #else or #endif with nothing open is still
			// consumed.
			var trimmed = line.Trim();
			var upper = trimmed.ToUpper();
			var parts = trimmed.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			
			if (upper.StartsWith("#IFDEF ") && parts.Length > 1)
			{
				var key = parts[1];
				conditionals.Insert(0, new Tuple<string, bool>(key, true));
				return true;
			}
			else if (upper.StartsWith("#IFNDEF ") && parts.Length > 1)
			{
				var key = parts[1];
				conditionals.Insert(0, new Tuple<string, bool>(key, false));
				return true;
			}
			else if (upper == "#ELSE")
			{
				if (conditionals.Count >= 1)
				{
					var lastCondition = conditionals[0];
					conditionals.RemoveAt(0);
					// #else flips only the innermost condition, turning an #ifdef into an #ifndef
					// on the same key or the reverse.
					conditionals.Insert(0, new Tuple<string, bool>(lastCondition.Item1, !lastCondition.Item2));
				}
				return true;
			}
			else if (upper == "#ENDIF")
			{
				if (conditionals.Count > 0)
				{
					conditionals.RemoveAt(0);
				}
				return true;
			}
			
			// Check if we should skip this line based on conditionals
			foreach (var conditional in conditionals)
			{
				var isIfDef = conditional.Item2;
				var conditionKey = conditional.Item1;
				
				if (isIfDef)
				{
					if (definesDict.ContainsKey(conditionKey))
						continue;
					// Skip line
					return true;
				}
				else
				{
					if (definesDict.ContainsKey(conditionKey))
						// Skip line
						return true;
				}
			}
			
			return false;
		}
	}
}
