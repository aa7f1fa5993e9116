/*
 * Converts text-source files into assembler source that emits each string as a `.byte` list. The
 * constructor fills a fixed table of bracketed names, then loads the character table from
 * charmap.tbl in the working directory, or builds a default table when that file is absent.
 * ConvertFile walks the input line by line. Include lines add defines, conditional lines push or
 * pop blocks that gate later lines, and header lines set the length limit and padding. After the
 * first `#org @` label, each kept line goes through ProcessString and gets a 0xFF terminator, and
 * the result is written beside the input with a `.s` extension.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DPE_Tool
{
	public class StringConverter
	{
		/// <summary>
		/// Fixed to charmap.tbl under the working directory and read once, by the constructor.
		/// </summary>
		private readonly string charMapPath;
		private readonly string workingDirectory;
		/// <summary>
		/// Maps short text, or a backslash plus one character, to its bytes. ProcessString tries
		/// plain keys of at most three characters, so a longer key in the table is never matched.
		/// </summary>
		private Dictionary<string, byte[]> charMapDict;
		/// <summary>
		/// Names written between square brackets in a string, each mapped to the exact bytes
		/// emitted. These are checked before the one-or-two hex digit form.
		/// </summary>
		private Dictionary<string, byte[]> specialBuffers;

		/// <summary>
		/// Both tables must be filled here before ConvertFile runs, because ProcessString reads
		/// them for every string.
		/// </summary>
		public StringConverter(string workingDir)
		{
			workingDirectory = workingDir;
			charMapPath = Path.Combine(workingDirectory, "charmap.tbl");
			InitializeSpecialBuffers();
			LoadCharMap();
		}

		private void InitializeSpecialBuffers()
		{
			specialBuffers = new Dictionary<string, byte[]>
			{
				{ ".", new byte[] { 0xB0 } },
				// Main special buffers
				{ "BUFFER", new byte[] { 0xFD } },
				{ "ATTACKER", new byte[] { 0xFD, 0x0F } },
				{ "TARGET", new byte[] { 0xFD, 0x10 } },
				{ "EFFECT_BANK", new byte[] { 0xFD, 0x11 } },
				{ "SCRIPTING_BANK", new byte[] { 0xFD, 0x13 } },
				{ "CURRENT_MOVE", new byte[] { 0xFD, 0x14 } },
				{ "LAST_ITEM", new byte[] { 0xFD, 0x16 } },
				{ "LAST_ABILITY", new byte[] { 0xFD, 0x17 } },
				{ "ATTACKER_ABILITY", new byte[] { 0xFD, 0x18 } },
				{ "TARGET_ABILITY", new byte[] { 0xFD, 0x19 } },
				{ "SCRIPTING_BANK_ABILITY", new byte[] { 0xFD, 0x1A } },
				{ "PLAYER_NAME", new byte[] { 0xFD, 0x23 } },
				// Other buffers
				{ "PLAYER", new byte[] { 0xFD, 0x01 } },
				{ "BUFFER1", new byte[] { 0xFD, 0x02 } },
				{ "BUFFER2", new byte[] { 0xFD, 0x03 } },
				{ "BUFFER3", new byte[] { 0xFD, 0x04 } },
				{ "RIVAL", new byte[] { 0xFD, 0x06 } },
				// Color buffers
				{ "WHITE", new byte[] { 0xFC, 0x01, 0x01 } },
				{ "BLACK", new byte[] { 0xFC, 0x01, 0x02 } },
				{ "GRAY", new byte[] { 0xFC, 0x01, 0x03 } },
				{ "RED", new byte[] { 0xFC, 0x01, 0x04 } },
				{ "ORANGE", new byte[] { 0xFC, 0x01, 0x05 } },
				{ "GREEN", new byte[] { 0xFC, 0x01, 0x06 } },
				{ "LIGHT_GREEN", new byte[] { 0xFC, 0x01, 0x07 } },
				{ "BLUE", new byte[] { 0xFC, 0x01, 0x08 } },
				{ "LIGHT_BLUE", new byte[] { 0xFC, 0x01, 0x09 } },
				// Hard-coded arrows
				{ "ARROW_UP", new byte[] { 0x79 } },
				{ "ARROW_DOWN", new byte[] { 0x7A } },
				{ "ARROW_LEFT", new byte[] { 0x7B } },
				{ "ARROW_RIGHT", new byte[] { 0x7C } },
				// Main text control characters
				{ "SHRINK", new byte[] { 0xFC, 0x06, 0x00 } },
				{ "PAUSE", new byte[] { 0xFC, 0x08 } },
				{ "PAUSE_UNTIL_PRESS", new byte[] { 0xFC, 0x09 } },
				{ "PLAY_BGM", new byte[] { 0xFC, 0x0B } },
				{ "ESCAPE", new byte[] { 0xFC, 0x0C } },
				{ "SHIFT_TEXT", new byte[] { 0xFC, 0x0D } },
				{ "PLAY_SE", new byte[] { 0xFC, 0x10 } },
				{ "CLEAR", new byte[] { 0xFC, 0x11 } },
				{ "SKIP", new byte[] { 0xFC, 0x12 } },
				{ "ALIGN", new byte[] { 0xFC, 0x13 } },
				{ "MIN_LETTER_SPACING", new byte[] { 0xFC, 0x14 } },
				{ "PAUSE_MUSIC", new byte[] { 0xFC, 0x17 } },
				{ "RESUME_MUSIC", new byte[] { 0xFC, 0x18 } },
				// Button symbols
				{ "A_BUTTON", new byte[] { 0xF8, 0x00 } },
				{ "B_BUTTON", new byte[] { 0xF8, 0x01 } },
				{ "L_BUTTON", new byte[] { 0xF8, 0x02 } },
				{ "R_BUTTON", new byte[] { 0xF8, 0x03 } },
				{ "START_BUTTON", new byte[] { 0xF8, 0x04 } },
				{ "SELECT_BUTTON", new byte[] { 0xF8, 0x05 } },
				{ "DPAD_UP", new byte[] { 0xF8, 0x06 } },
				{ "DPAD_DOWN", new byte[] { 0xF8, 0x07 } },
				{ "DPAD_LEFT", new byte[] { 0xF8, 0x08 } },
				{ "DPAD_RIGHT", new byte[] { 0xF8, 0x09 } },
				{ "DPAD_UP_DOWN", new byte[] { 0xF8, 0x0A } },
				{ "DPAD_LEFT_RIGHT", new byte[] { 0xF8, 0x0B } },
				{ "DPAD", new byte[] { 0xF8, 0x0C } }
			};
		}

		private void LoadCharMap()
		{
			charMapDict = new Dictionary<string, byte[]>();
			// Without a table file the defaults are used and the method returns early, so the
			// forced space entry at the end is not reached; the defaults set their own space.
			if (!File.Exists(charMapPath))
			{
				CreateDefaultCharMap();
				return;
			}

			foreach (string line in File.ReadAllLines(charMapPath, Encoding.UTF8))
			{
				// Blank lines and lines beginning with /FF are skipped.
				if (string.IsNullOrWhiteSpace(line) || line.StartsWith("/FF"))
					continue;

				// Only lines with exactly one '=' are used, so an entry whose text is '=' itself
				// is dropped. The left side is space-separated hex: "41 42=ab" maps "ab" to 0x41,
				// 0x42. A later line for the same text replaces an earlier one, and a hex value
				// that does not parse throws out of the constructor.
				string[] parts = line.Split('=');
				if (parts.Length == 2)
				{
					string[] hexBytes = parts[0].Trim().Split(' ');
					// Trimming means a table line cannot define the space character, which is why
					// space is set to 0x00 after the loop.
					string character = parts[1].Trim();
					
					if (hexBytes.Length > 1)
					{
						byte[] byteArray = new byte[hexBytes.Length];
						for (int k = 0; k < hexBytes.Length; k++)
						{
							byteArray[k] = Convert.ToByte(hexBytes[k], 16);
						}
						charMapDict[character] = byteArray;
					}
					else
					{
						charMapDict[character] = new byte[] { Convert.ToByte(hexBytes[0], 16) };
					}
				}
			}
			
			// Default space handling
			charMapDict[" "] = new byte[] { 0x00 };
		}

		/// <summary>
		/// Letters and digits map to consecutive bytes: 'A' gives 0xBB and 'Z' gives 0xBB + 25 =
		/// 0xD4, 'a' gives 0xD5, and '0' gives 0xA1.
		/// </summary>
		private void CreateDefaultCharMap()
		{
			// Create a basic charmap if none exists
			for (char c = 'A'; c <= 'Z'; c++)
			{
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
			
			// Control characters
			charMapDict["\\n"] = new byte[] { 0xFE };
			// Escape keys are a backslash plus one letter, the same two-character form
			// ProcessString builds after reading a backslash. The "\\\"" key is also used for a
			// bare double quote in a string.
			charMapDict["\\l"] = new byte[] { 0xFA };
			charMapDict["\\p"] = new byte[] { 0xFB };
			charMapDict["\\\""] = new byte[] { 0xB1 };
		}

		/// <summary>
		/// Lines are tested in order: include, then conditional directive or skipped block, then
		/// blank or comment. So includes and directives act even before the first label. stringType
		/// moves from 0 to 1 at the first `#org @` line and never goes back. As a result, maxLength
		/// and fillWithFF are read only in the header and apply to every string in the file.
		/// </summary>
		public void ConvertFile(string fileName)
		{
			StringBuilder output = new StringBuilder();
			output.AppendLine(".thumb");
			output.AppendLine(".text");
			output.AppendLine(".align 2");
			output.AppendLine();

			int maxLength = 0;
			bool fillWithFF = false;
			int stringType = 0; // 0 == reading defines, 1 == reading strings
			int lineNum = 0;
			
			Dictionary<string, object> definesDict = new Dictionary<string, object>();
			// Stack of open #ifdef/#ifndef blocks with the newest at index 0; each entry holds the
			// define name and true for #ifdef.
			List<Tuple<string, bool>> conditionals = new List<Tuple<string, bool>>();

			string[] lines = File.ReadAllLines(fileName, Encoding.UTF8);
			foreach (string rawLine in lines)
			{
				lineNum++;
				string line = rawLine.TrimEnd('\r', '\n');
				
				// Handle file inclusion
				if (TryProcessFileInclusion(line, definesDict))
					continue;
					
				// Handle conditional compilation commands
				if (TryProcessConditionalCompilation(line, definesDict, conditionals))
					continue;
					
				// Skip empty lines and comments
				if (string.IsNullOrWhiteSpace(line) || line.StartsWith("//"))
					continue;

				if (stringType == 0)
				{
					line = line.Trim();
					// `#org @` is matched in any letter case, and the label is everything after
					// those six characters. For example, "#org @main_text" emits ".global
					// main_text" and "main_text:".
					if (line.ToUpper().StartsWith("#ORG @") && line.Length > 6)
					{
						string labelName = line.Substring(6);
						output.AppendLine($".global {labelName}");
						output.AppendLine($"{labelName}:");
						stringType = 1;
					}
					else if (line.Contains("MAX_LENGTH") && line.Contains("="))
					{
						// "MAX_LENGTH = 20" sets maxLength to 20. The key is found anywhere in the
						// line, in its exact case, and the text after the first '=' must be a
						// plain integer; otherwise the error is printed and the earlier value
						// stays.
						try
						{
							maxLength = int.Parse(line.Split('=')[1].Trim());
						}
						catch
						{
							Console.WriteLine($"Error reading max length on line {lineNum} in file: \"{fileName}\"");
						}
					}
					else if (line.Contains("FILL_FF") && line.Contains("="))
					{
						// bool.Parse accepts true or false in any case. Padding also needs
						// maxLength above zero, because ProcessString pads only while the count is
						// below it.
						try
						{
							fillWithFF = bool.Parse(line.Split('=')[1].Trim());
						}
						catch
						{
							Console.WriteLine($"Error reading FF fill on line {lineNum} in file: \"{fileName}\"");
						}
					}
				}
				else if (stringType == 1)
				{
					// Further labels start new symbols in the same output; the header settings are
					// not read again.
					if (line.Trim().ToUpper().StartsWith("#ORG @") && line.Trim().Length > 6)
					{
						line = line.Trim();
						string labelName = line.Substring(6);
						output.AppendLine($".global {labelName}");
						output.AppendLine($"{labelName}:");
						continue;
					}

					// The line here is not trimmed, so leading spaces are converted into space
					// bytes.
					string processedString = ProcessString(line, lineNum, maxLength, fillWithFF);
					output.Append(processedString);
					// ProcessString ends with ", " after any byte, so this terminator closes the list.
					output.AppendLine("0xFF");
					output.AppendLine();
				}
			}

			// Only the extension is replaced. For example, "a.string" becomes "a.s".
			File.WriteAllText(Path.ChangeExtension(fileName, ".s"), output.ToString());
		}

		/// <summary>
		/// Scans left to right in one of three modes: inside brackets, right after a backslash, or
		/// plain text. Each byte written adds one to outputLength and gets a ", " before it unless
		/// it is the first. With the default table, "Hi[PLAYER]!" becomes ".byte 0xC2, 0xDD, 0xFD,
		/// 0x01, 0xAB, ". An unmatched plain character ends the whole program.
		/// </summary>
		private string ProcessString(string str, int lineNum, int maxLength, bool fillWithFF)
		{
			StringBuilder output = new StringBuilder();
			output.Append(".byte ");

			bool inBraces = false;
			bool nextCharIsEscape = false;
			string braceContent = "";
			int outputLength = 0;
			bool isFirstByte = true;

			for (int i = 0; i < str.Length; i++)
			{
				char c = str[i];

				// Check maximum length using byte count
				if (maxLength > 0 && outputLength >= maxLength)
				{
					Console.WriteLine($"Warning: The string \"{str}\" has exceeded the maximum length of {maxLength} and has been truncated!");
					break;
				}

				// Characters collect in braceContent until ']'. An unclosed '[' takes the rest of
				// the line and emits nothing for it.
				if (inBraces)
				{
					if (c == ']')
					{
						inBraces = false;
						if (specialBuffers.ContainsKey(braceContent))
						{
							byte[] bufferBytes = specialBuffers[braceContent];
							foreach (byte b in bufferBytes)
							{
								// Check if this buffer would exceed maximum length
								if (maxLength > 0 && outputLength >= maxLength)
								{
									Console.WriteLine($"Warning: The string buffer \"{braceContent}\" has exceeded the maximum length of {maxLength} and has been truncated!");
									// This break leaves only the byte loop; the outer check then
									// stops at the next source character.
									break;
								}

								if (!isFirstByte)
								{
									output.Append(", ");
								}
								output.Append($"0x{b:X2}");
								isFirstByte = false;
								outputLength++;
							}
						}
						else if (braceContent.Length <= 2 && byte.TryParse(braceContent, System.Globalization.NumberStyles.AllowHexSpecifier, null, out byte hexByte))
						{
							// Direct hex input
							if (!isFirstByte)
							{
								output.Append(", ");
							}
							// One or two hex digits give that byte, so "[1F]" becomes 0x1F. Any
							// other short text is an unknown name.
							output.Append($"0x{hexByte:X2}");
							isFirstByte = false;
							outputLength++;
						}
						else
						{
							// An unknown name prints a warning and still emits a single 0x00 byte.
							Console.WriteLine($"Warning: The string buffer \"{braceContent}\" is not recognized!");
							if (!isFirstByte)
							{
								output.Append(", ");
							}
							output.Append("0x00");
							isFirstByte = false;
							outputLength++;
						}
						braceContent = "";
					}
					else
					{
						braceContent += c.ToString();
					}
				}
				else if (nextCharIsEscape)
				{
					// The key is a backslash plus this character, and only the first byte of its
					// entry is written. An unknown escape prints an error and emits nothing.
					nextCharIsEscape = false;
					string escapeChar = @"\" + c.ToString();
					if (charMapDict.ContainsKey(escapeChar))
					{
						if (!isFirstByte)
						{
							output.Append(", ");
						}
						output.Append($"0x{charMapDict[escapeChar][0]:X2}");
						isFirstByte = false;
						outputLength++;
					}
					else
					{
						Console.WriteLine($"Error parsing string: \"{str}\" (Line {lineNum})");
					}
				}
				else if (c == '[')
				{
					inBraces = true;
				}
				else if (c == '\\')
				{
					nextCharIsEscape = true;
				}
				else if (c == '"')
				{
					// A bare double quote uses the "\\\"" entry; if that key is missing, the quote
					// is dropped with no message.
					if (charMapDict.ContainsKey("\\\""))
					{
						if (!isFirstByte)
						{
							output.Append(", ");
						}
						output.Append($"0x{charMapDict["\\\""][0]:X2}");
						isFirstByte = false;
						outputLength++;
					}
				}
				else
				{
					// Try character mapping from longest to shortest
					string matchedChar = null;
					int matchLength = 0;
					
					// If the table holds "abc" and the text is "abcd", the three-character key
					// wins and i moves two further, so the next pass starts at 'd'.
					for (int len = 3; len > 0; len--)
					{
						if (i + len <= str.Length)
						{
							string testChar = str.Substring(i, len);
							if (charMapDict.ContainsKey(testChar))
							{
								matchedChar = testChar;
								matchLength = len;
								break;
							}
						}
					}

					if (matchedChar != null)
					{
						byte[] array = charMapDict[matchedChar];
						for (int j = 0; j < array.Length; j++)
						{
							if (!isFirstByte)
							{
								output.Append(", ");
							}
							output.Append($"0x{array[j]:X2}");
							isFirstByte = false;
							outputLength++;
						}
						i += matchLength - 1;
					}
					else
					{
						Console.WriteLine($"Error parsing string on line {lineNum} at character \"{c}\".");
						// The program ends with code 1 before ConvertFile writes anything, so no
						// .s file is produced for this input.
						Environment.Exit(1);
					}
				}
			}

			// Handle FF filling for maximum length
			if (outputLength < maxLength && fillWithFF)
			{
				// With maxLength 8 and 5 bytes written, three 0xFF bytes follow here, then the
				// caller's 0xFF terminator.
				while (outputLength < maxLength)
				{
					if (!isFirstByte)
					{
						output.Append(", ");
					}
					output.Append("0xFF");
					isFirstByte = false;
					outputLength++;
				}
			}

			// Leaves a trailing separator after any byte so the caller can append the terminator.
			if (!isFirstByte)
			{
				output.Append(", ");
			}
			return output.ToString();
		}

		/// <summary>
		/// Returns true for every "#include" line, even when the file is missing or unreadable (which
		/// is reported), so the line never reaches the output.
		/// </summary>
		private bool TryProcessFileInclusion(string line, Dictionary<string, object> definesDict)
		{
			// The line must begin exactly with #include and a quote, with no leading space. The
			// path is the text between the first two quotes.
			if (line.StartsWith("#include \""))
			{
				try
				{
					// A relative path resolves against workingDirectory.
					string includeFile = Path.Combine(workingDirectory, line.Split('"')[1].Trim());
					if (File.Exists(includeFile))
					{
						string[] includeLines = File.ReadAllLines(includeFile);
						foreach (string includeLine in includeLines)
						{
							// Only #define lines of the included file are read; everything else is
							// ignored, including further #include lines.
							if (includeLine.StartsWith("#define "))
							{
								try
								{
									string[] parts = includeLine.Trim().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
									if (parts.Length >= 2)
									{
										string defineName = parts[1];
										// A define with no value, or whose third token starts a
										// comment, is stored as true; otherwise the third token is
										// stored as a string. Later code only tests whether the
										// name is present.
										object defineValue = true;
										
										if (parts.Length > 2 && !parts[2].StartsWith("//") && !parts[2].StartsWith("/*"))
										{
											defineValue = parts[2];
										}
										
										definesDict[defineName] = defineValue;
									}
								}
								catch
								{
									// Ignore parsing errors
								}
							}
						}
					}
					else
					{
						Console.WriteLine($"Error: The include file \"{includeFile}\" was not found!");
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine($"Error reading include \"{line}\": {ex.Message}");
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Directive lines return true so the caller drops them. Any other line returns true when
		/// an open block fails, which skips it: an #ifdef block needs its name defined, and an
		/// #ifndef block needs it absent. Defines are tested as each line arrives.
		/// </summary>
		private bool TryProcessConditionalCompilation(string line, Dictionary<string, object> definesDict, List<Tuple<string, bool>> conditionals)
		{
			string trimmedLine = line.Trim();
			string upperLine = trimmedLine.ToUpper();
			string[] tokens = trimmedLine.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			
			// Keywords match in any case, but names keep their case. An #ifdef with no name is not
			// treated as a directive and falls through to the block check below.
			if (upperLine.StartsWith("#IFDEF ") && tokens.Length > 1)
			{
				string defineName = tokens[1];
				conditionals.Insert(0, new Tuple<string, bool>(defineName, true));
				return true;
			}
			else if (upperLine.StartsWith("#IFNDEF ") && tokens.Length > 1)
			{
				string defineName = tokens[1];
				conditionals.Insert(0, new Tuple<string, bool>(defineName, false));
				return true;
			}
			else if (upperLine == "#ELSE")
			{
				// #else flips the innermost block, turning #ifdef FOO into #ifndef FOO. An #else
				// or #endif with no open block is dropped without effect.
				if (conditionals.Count >= 1)
				{
					Tuple<string, bool> currentCondition = conditionals[0];
					conditionals.RemoveAt(0);
					conditionals.Insert(0, new Tuple<string, bool>(currentCondition.Item1, !currentCondition.Item2));
				}
				return true;
			}
			else if (upperLine == "#ENDIF")
			{
				if (conditionals.Count > 0)
				{
					conditionals.RemoveAt(0);
				}
				return true;
			}
			
			// Check if we're in a conditional block that should skip this line
			foreach (Tuple<string, bool> condition in conditionals)
			{
				// Every open block must pass, so nested blocks combine as a logical AND.
				bool isIfDef = condition.Item2;
				string defineName = condition.Item1;
				
				if (isIfDef)
				{
					if (!definesDict.ContainsKey(defineName))
					{
						return true; // Skip this line - ifdef condition not met
					}
				}
				else
				{
					if (definesDict.ContainsKey(defineName))
					{
						return true; // Skip this line - ifndef condition not met
					}
				}
			}
			
			return false;
		}
	}
}
