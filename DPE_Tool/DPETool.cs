using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace DPE_Tool
{
    /// <summary>
    /// All state is static, so concurrent Build calls share one completion event, one logger and
    /// one progress callback.
    /// </summary>
    public static class DPETool
    {
        // Use ManualResetEventSlim for better control over threading
        private static readonly ManualResetEventSlim buildCompletionEvent = new ManualResetEventSlim(false);

        public static Action<string> LogMessage;

        /// <summary>
        /// Waits for any pending build operations to complete.
        /// Call this before loading the ROM in the emulator to ensure the file is saved.
        /// </summary>
        /// <param name="timeoutMs">Maximum time to wait in milliseconds (default 30 seconds)</param>
        /// <returns>True if build completed, false if timeout occurred</returns>
        public static bool WaitForBuildCompletion(int timeoutMs = 30000)
        {
            // The event starts unset, is reset before each build and is set only on success. A
            // failed build, or a call before any build, waits the full timeout and returns false.
            return buildCompletionEvent.Wait(timeoutMs);
        }
        
        /// <summary>
        /// Builds and inserts the DPE into the ROM.
        /// </summary>
        /// <param name="workingDirectory">Working directory containing source files</param>
        /// <param name="romPath">Path to the ROM file</param>
        /// <param name="offset">Offset where DPE will be inserted</param>
        /// <param name="searchFreeSpace">If true, searches for free space instead of using the specified offset</param>
        public static bool Build(string workingDirectory, string romPath, int offset, bool searchFreeSpace = false)
        {
            return Build("DPE", LogMessage, new Builder(workingDirectory), new Inserter(workingDirectory, offset, romPath), workingDirectory, offset, searchFreeSpace);
        }

        /// <summary>
        /// The steps of a build, shared with CFRU_Tool.CFRUTool: name goes into the messages, and
        /// logMessage is the log of this build, its builder and its inserter.
        /// </summary>
        public static bool Build(string name, Action<string> logMessage, Builder builder, Inserter inserter, string workingDirectory, int offset, bool searchFreeSpace)
        {
            try
            {
                // Reset the completion event, so that a build that fails at any step leaves it unset
                buildCompletionEvent.Reset();

                // Returns before the linker script or ROM is touched.
                if (!Directory.Exists(workingDirectory))
                {
                    logMessage?.Invoke("Error: Working directory '" + workingDirectory + "' does not exist.");
                    return false;
                }

                // Set up logging
                Builder.LogMessage = logMessage;
                // These are static fields, so every Builder and Inserter logs through the last
                // callback assigned here.
                Inserter.LogMessage = logMessage;
                
                // Calculate total steps
                int buildSteps = builder.GetTotalSteps();
                int insertSteps = inserter.GetTotalSteps();
                int totalSteps = buildSteps + insertSteps;
                
                // Save original progress callback
                var originalBuilderProgress = Builder.ProgressUpdate;
                
                // Set up combined progress tracking
                Builder.ProgressUpdate = (progress) => {
                    // Scales builder progress into the build's share of the combined range. With 6
                    // build steps and 2 insert steps, a builder value of 1000 becomes 6 * 1000 / 8
                    // = 750.
                    int combinedProgress = totalSteps > 0 ? (buildSteps * progress) / totalSteps : 0;
                    originalBuilderProgress?.Invoke(combinedProgress);
                };
                
                // The finally block restores the builder callback even on an early return or
                // exception. Without it, the next Build would capture this wrapper as its
                // "original" and scale progress twice.
                try
                {
                    // Find free space if requested
                    if (searchFreeSpace)
                    {
                        logMessage?.Invoke("Searching for free space...");
                        offset = inserter.FindFreeSpace(327680, offset);
                        // A zero result means the search failed, so offset 0 can never be accepted
                        // from a free-space search.
                        if (offset == 0)
                        {
                            logMessage?.Invoke("Error: Could not find enough free space.");
                            return false;
                        }
                        logMessage?.Invoke($"Found free space at offset: 0x{offset:X8}");
                    }
                    
                    // Update linker script with the correct offset
                    UpdateLinkerScript(workingDirectory, offset);
                    
                    // Build the assembly
                    logMessage?.Invoke($"Building {name}...");
                    builder.Build();
                    
                    // Add a small delay to ensure all parallel operations have completed
                    logMessage?.Invoke("Waiting for parallel build operations to complete...");
                    Thread.Sleep(500);
                    
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                    
                    // Add another small delay after GC collection
                    Thread.Sleep(500);
                    
                    // Insert the built file into ROM
                    logMessage?.Invoke("Inserting into ROM...");
                    
                    // Calculate current progress based on completed steps
                    int progressBase = totalSteps > 0 ? (buildSteps * 1000) / totalSteps : 0;
                    // Insertion continues from where the build share ends. With 6 build and 2
                    // insert steps this is 6 * 1000 / 8 = 750.
                    inserter.Insert(progressBase);
                    
                    // Wait a bit before signaling completion to ensure all I/O is finished
                    logMessage?.Invoke("Waiting for insert operations to complete...");
                    Thread.Sleep(500);
                    
                    GC.WaitForPendingFinalizers();
                    
                    // Signal that build is complete
                    buildCompletionEvent.Set();
                    
                    logMessage?.Invoke($"{name} build completed successfully!");
                    return true;
                }
                finally
                {
                    // Restore original progress callback
                    Builder.ProgressUpdate = originalBuilderProgress;
                }
            }
            catch (Exception ex)
            {
                // Any failure returns false without setting the completion event, so waiters time
                // out.
                logMessage?.Invoke($"Error during {name} build: " + ex.Message);
                logMessage?.Invoke("Stack trace: " + ex.StackTrace);
                return false;
            }
        }
        
        public static void CleanBuild(string workingDirectory)
        {
            try
            {
                // Remove generated files and build outputs
                string testRom = Path.Combine(workingDirectory, "test.gba");
                if (File.Exists(testRom))
                {
                    File.Delete(testRom);
                    LogMessage?.Invoke("test.gba removed.");
                }

                string repoints = Path.Combine(workingDirectory, "generatedrepoints");
                if (File.Exists(repoints))
                {
                    File.Delete(repoints);
                    LogMessage?.Invoke("generatedrepoints removed.");
                }

                string offsets = Path.Combine(workingDirectory, "offsets.ini");
                if (File.Exists(offsets))
                {
                    File.Delete(offsets);
                    LogMessage?.Invoke("offsets.ini removed.");
                }

                string buildDir = Path.Combine(workingDirectory, "build");
                if (Directory.Exists(buildDir))
                {
                    // Clean build artifacts, keeping image (IMG_) and audio (SND_) files
                    string[] filesToClean = Directory.GetFiles(buildDir)
                        .Where(file => 
                        {
                            // Only files directly inside build are considered. Subdirectories and
                            // their contents are left in place.
                            string fileName = Path.GetFileName(file);
                            return !fileName.StartsWith("IMG_") && !fileName.StartsWith("SND_");
                        })
                        .ToArray();
                    
                    foreach (string file in filesToClean)
                    {
                        File.Delete(file);
                    }
                    
                    // Nothing is logged when every file was an image or audio file, or the folder
                    // was empty.
                    if (filesToClean.Length > 0)
                    {
                        LogMessage?.Invoke($"Build files cleaned ({filesToClean.Length} files removed, image/audio files preserved).");
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the cleanup partway, and files already deleted stay deleted.
                LogMessage?.Invoke("Error during clean: " + ex.Message);
            }
        }

        private static void UpdateLinkerScript(string workingDirectory, int offset)
        {
            string linkerPath = Path.Combine(workingDirectory, "linker.ld");
            if (File.Exists(linkerPath))
            {
                string[] lines = File.ReadAllLines(linkerPath);
                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i].Contains("rom     : ORIGIN"))
                    {
                        // Only the first line containing this exact text, with five spaces, is
                        // rewritten. If no line matches, the file is written back unchanged. The
                        // GBA cartridge ROM starts at 0x08000000, so offset 0x800000 gives ORIGIN
                        // = (0x08000000 + 0x800000).
                        lines[i] = $"\t\trom     : ORIGIN = (0x08000000 + 0x{offset:X}), LENGTH = 32M";
                        break;
                    }
                }
                File.WriteAllLines(linkerPath, lines);
            }
            else
            {
                // Create a default linker script if it doesn't exist
                CreateDefaultLinkerScript(linkerPath, offset);
            }
        }
        
        private static void CreateDefaultLinkerScript(string linkerPath, int offset)
        {
            // Braces are doubled to escape them in the interpolated string. The rom line keeps the
            // text UpdateLinkerScript searches for, so later builds can rewrite it.
            string linkerContent = $@"OUTPUT_ARCH(arm)
MEMORY {{

		rom     : ORIGIN = (0x08000000 + 0x{offset:X}), LENGTH = 32M
        ewram   : ORIGIN = 0x02000000, LENGTH = 4M - 4k
}}

SECTIONS {{
        .text : {{

                FILL (0xABCD)

                __text_start = . ;
                *(.init)
                *(.text)
                *(.ctors)
                *(.dtors)
                *(.rodata)
                *(.fini)
                *(COMMON)
                __text_end  = . ;

                __bss_start__ = . ;
                *(.bss)
                __bss_end__ = . ;
        _end = __bss_end__ ;
        __end__ = __bss_end__ ;
        }} >rom = 0xff
}}";
            File.WriteAllText(linkerPath, linkerContent);
        }
    }
}
