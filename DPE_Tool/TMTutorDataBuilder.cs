/*
 * Builds per-species compatibility bitfields for two tables and writes each as assembler `.byte`
 * rows. Each .txt file under a source folder stands for one entry, numbered from its file name,
 * and lists species by decimal, hex or define name. Those names come from #define lines in
 * include/species.h, loaded by the constructor. BuildData sets data[species][entry] for each
 * listed species, then packs every species row into bytes with entry 0 in the lowest bit of the
 * first byte. It skips all work when the output is newer than every source file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DPE_Tool
{
	public class TMTutorDataBuilder
	{
		/// <summary>
		/// Entries per table: 128 bits give 16 bytes per species row, and 152 give 19.
		/// </summary>
		private const int TM_HM_COUNT = 128;
		private const int TUTOR_COUNT = 152;
		/// <summary>
		/// One row is written for each species number from 0 to 1439, whether or not species.h
		/// defines it.
		/// </summary>
		private const int SPECIES_COUNT = 1440;
		
		private readonly string TM_OUTPUT;
		private readonly string TUTOR_OUTPUT;
		private readonly string TM_COMPATIBILITY;
		private readonly string TUTOR_COMPATIBILITY;
		private readonly string SPECIES_DEFINES;
		private readonly string workingDirectory;
		
		private Dictionary<int, string> speciesDict;
		/// <summary>
		/// Name-to-number lookup used by BuildData; a repeated name keeps its last value.
		/// </summary>
		private Dictionary<string, int> reverseSpeciesDict;

		public TMTutorDataBuilder(string workingDir)
		{
			workingDirectory = workingDir;
			TM_OUTPUT = Path.Combine(workingDirectory, "assembly", "generated", "tm_compatibility.s");
			TUTOR_OUTPUT = Path.Combine(workingDirectory, "assembly", "generated", "tutor_compatibility.s");
			TM_COMPATIBILITY = Path.Combine(workingDirectory, "src", "tm_compatibility");
			TUTOR_COMPATIBILITY = Path.Combine(workingDirectory, "src", "tutor_compatibility");
			SPECIES_DEFINES = Path.Combine(workingDirectory, "include", "species.h");
			
			LoadSpeciesDefines();
		}

		public void BuildTMData()
		{
			BuildData(TM_COMPATIBILITY, TM_HM_COUNT, TM_OUTPUT, "TMHM");
		}

		public void BuildTutorData()
		{
			BuildData(TUTOR_COMPATIBILITY, TUTOR_COUNT, TUTOR_OUTPUT, "Tutor");
		}

		/// <summary>
		/// Skips the rebuild only when the output exists and no .txt file is newer than it. With no
		/// .txt files at all, the output is rewritten with all-zero rows.
		/// </summary>
		private void BuildData(string directory, int numEntries, string outputFile, string dataType)
		{
			if (!Directory.Exists(directory))
			{
				Console.WriteLine($"Warning: {directory} not found. Skipping {dataType} data generation.");
				return;
			}

			// Subfolders are searched too. File order does not matter, since each file only sets
			// bits.
			string[] files = Directory.GetFiles(directory, "*.txt", SearchOption.AllDirectories);
			
			// Check if output file is newer than all files in directory
			if (File.Exists(outputFile) && files.Length > 0)
			{
				DateTime outputTime = File.GetLastWriteTime(outputFile);
				bool allOlder = true;
				
				foreach (string file in files)
				{
					if (File.GetLastWriteTime(file) > outputTime)
					{
						allOlder = false;
						break;
					}
				}
				
				if (allOlder)
				{
					return; // No need to rebuild
				}
			}

			Console.WriteLine($"Processing {dataType} Data.");

			// Initialize data structure
			List<List<int>> data = new List<List<int>>();
			for (int i = 0; i < SPECIES_COUNT; i++)
			{
				List<int> row = new List<int>();
				for (int j = 0; j < numEntries; j++)
				{
					row.Add(0);
				}
				data.Add(row);
			}

			// Process each file
			foreach (string file in files)
			{
				int fileIndex = -1;
				try
				{
					// Extract numbers from filename
					string fileName = Path.GetFileNameWithoutExtension(file);
					// A file named "7.txt" is entry 7, stored at index 6. Otherwise the name is
					// split on spaces and underscores and the first whole-number part is used, so
					// "TM_07" also gives index 6 but "TM07" is ignored. A number of 0, or one
					// above numEntries, is rejected below.
					if (int.TryParse(fileName, out fileIndex))
					{
						fileIndex--; // Make it 0-based
					}
					else
					{
						// Try to extract number from string
						bool numberFound = false;
						string[] parts = fileName.Split(new char[] { ' ', '_' });
						foreach (string part in parts)
						{
							if (int.TryParse(part, out fileIndex))
							{
								fileIndex--; // Make it 0-based
								numberFound = true;
								break;
							}
						}
						if (!numberFound)
						{
							fileIndex = -1;
						}
					}

					if (fileIndex < 0 || fileIndex >= numEntries)
					{
						Console.WriteLine($"Ignoring file: \"{file}\"\n{dataType} number not valid.");
						continue;
					}
				}
				catch
				{
					Console.WriteLine($"Ignoring file: \"{file}\"\nNot valid {dataType} file.");
					continue;
				}

				// Read and process file contents
				string[] lines = File.ReadAllLines(file);
				int lineNumber = 0;
				
				foreach (string line in lines)
				{
					lineNumber++;
					
					// Skip first line if it contains ":"
					if (lineNumber == 1 && line.Contains(":"))
						continue;

					string trimmedLine = line.Trim();
					if (string.IsNullOrWhiteSpace(trimmedLine))
						continue;

					try
					{
						int speciesValue;
						
						// Try to parse as number first
						if (!int.TryParse(trimmedLine, out speciesValue))
						{
							// Try hex
							if (trimmedLine.StartsWith("0x") || trimmedLine.StartsWith("0X"))
							{
								speciesValue = Convert.ToInt32(trimmedLine, 16);
							}
							else
							{
								// Try to resolve as species name
								if (reverseSpeciesDict.ContainsKey(trimmedLine))
								{
									speciesValue = reverseSpeciesDict[trimmedLine];
								}
								else if (reverseSpeciesDict.ContainsKey("SPECIES_" + trimmedLine))
								{
									speciesValue = reverseSpeciesDict["SPECIES_" + trimmedLine];
								}
								else
								{
									Console.WriteLine($"Error with key: {trimmedLine} on line {lineNumber} in: {file}");
									continue;
								}
							}
						}

						// Numbers outside 0 to 1439 are dropped without a message.
						if (speciesValue >= 0 && speciesValue < SPECIES_COUNT)
						{
							data[speciesValue][fileIndex] = 1;
						}
					}
					catch (Exception ex)
					{
						Console.WriteLine($"Error processing line {lineNumber} in {file}: {ex.Message}");
					}
				}
			}

			// Write output file
			using (StreamWriter writer = new StreamWriter(outputFile))
			{
				writer.WriteLine(".thumb");
				writer.WriteLine(".align 2");
				writer.WriteLine();
				writer.WriteLine("@THIS IS A GENERATED FILE! DO NOT MODIFY IT!");
				writer.WriteLine();
				writer.WriteLine($".global g{dataType}Learnsets");
				writer.WriteLine($"g{dataType}Learnsets:");

				foreach (List<int> row in data)
				{
					writer.Write(".byte ");
					
					// Convert bit array to string
					string bitString = string.Join("", row);
					
					// Fix endianness
					string fixedBitString = FixEndian(bitString);
					
					// Convert to bytes
					List<string> bytes = new List<string>();
					// If entries 0 and 2 are set, the first chunk "10100000" is reversed to
					// "00000101" and written as 0x05. Both counts are multiples of eight, so the
					// zero padding is not reached for them.
					for (int i = 0; i < fixedBitString.Length; i += 8)
					{
						string byteString = fixedBitString.Substring(i, Math.Min(8, fixedBitString.Length - i));
						// Pad with zeros if needed
						while (byteString.Length < 8)
							byteString += "0";
						
						byte byteValue = Convert.ToByte(byteString, 2);
						bytes.Add($"0x{byteValue:X2}");
					}
					
					writer.WriteLine(string.Join(",", bytes));
				}
			}
		}

		/// <summary>
		/// Reverses each 8-character chunk, so the character for entry 8k+n lands at position 7-n,
		/// which Convert.ToByte reads as bit n.
		/// </summary>
		private string FixEndian(string bitString)
		{
			// Fix endianness by reversing bits within each byte
			StringBuilder result = new StringBuilder();
			
			for (int i = 0; i < bitString.Length; i += 8)
			{
				string chunk = bitString.Substring(i, Math.Min(8, bitString.Length - i));
				char[] chars = chunk.ToCharArray();
				Array.Reverse(chars);
				result.Append(new string(chars));
			}
			
			return result.ToString();
		}

		/// <summary>
		/// Without species.h, the names SPECIES_0 to SPECIES_1439 are made. Otherwise each line
		/// whose first token is #define and whose value is decimal or 0x hex is loaded. Other
		/// values are skipped, and hex that fails to parse is caught and ignored.
		/// </summary>
		private void LoadSpeciesDefines()
		{
			speciesDict = new Dictionary<int, string>();
			reverseSpeciesDict = new Dictionary<string, int>();

			if (!File.Exists(SPECIES_DEFINES))
			{
				Console.WriteLine($"Warning: {SPECIES_DEFINES} not found. Using default species mapping.");
				// Create basic mapping for all species
				for (int i = 0; i < SPECIES_COUNT; i++)
				{
					string speciesName = $"SPECIES_{i}";
					speciesDict[i] = speciesName;
					reverseSpeciesDict[speciesName] = i;
				}
				return;
			}

			// Parse species.h file for #define directives
			string[] lines = File.ReadAllLines(SPECIES_DEFINES);
			
			foreach (string line in lines)
			{
				if (line.Contains("#define "))
				{
					string[] parts = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
					if (parts.Length >= 3 && parts[0] == "#define")
					{
						string defineName = parts[1];
						string defineValue = parts[2];
						
						try
						{
							int speciesNum;
							if (int.TryParse(defineValue, out speciesNum))
							{
								speciesDict[speciesNum] = defineName;
								reverseSpeciesDict[defineName] = speciesNum;
							}
							else if (defineValue.StartsWith("0x") || defineValue.StartsWith("0X"))
							{
								speciesNum = Convert.ToInt32(defineValue, 16);
								speciesDict[speciesNum] = defineName;
								reverseSpeciesDict[defineName] = speciesNum;
							}
						}
						catch
						{
							// Ignore invalid defines
						}
					}
				}
			}
		}
	}
}
