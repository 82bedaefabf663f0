/*
 * Supplies the arena layout used for boss waves as a cached ArenaPattern. Initialize reads the
 * embedded layout text into memory. GetBossArenaPattern later prefers a non-blank override file
 * under the config folder, falls back to that embedded text, and parses the result once.
 * Initialize must run before the first GetBossArenaPattern call, or the embedded fallback is null.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using BepInEx;
using UnityEngine;

namespace CyberGrindBossWaves
{
    internal static class BossArenaLoader
    {
        private const string EmbeddedResourceName = "CyberGrindBossWaves.BossArena.cgp";

        private static string _rawContent;
        private static ArenaPattern _cachedPattern;

        /// <summary>
        /// This file is read only until a pattern has been cached, so edits made after that are not
        /// picked up.
        /// </summary>
        public static string CustomArenaFilePath =>
            Path.Combine(Paths.ConfigPath, "CyberGrindBossWaves", "BossArena.cgp");

        public static void Initialize()
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(EmbeddedResourceName))
            {
                // A missing resource leaves _rawContent null, so without an override file every
                // parse returns null.
                if (stream == null)
                {
                    Plugin.Log.LogError($"Failed to locate embedded resource '{EmbeddedResourceName}'.");
                    return;
                }

                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    _rawContent = reader.ReadToEnd();
                }
            }
        }

        public static ArenaPattern GetBossArenaPattern()
        {
            // Only a non-null result is cached, so a failed parse is tried again on the next call.
            if (_cachedPattern != null)
            {
                return _cachedPattern;
            }

            string contentToParse = _rawContent;

            if (File.Exists(CustomArenaFilePath))
            {
                try
                {
                    string customContent = File.ReadAllText(CustomArenaFilePath, Encoding.UTF8);
                    // A blank or whitespace-only override is ignored, and the embedded text is
                    // used instead.
                    if (!string.IsNullOrWhiteSpace(customContent))
                    {
                        contentToParse = customContent;
                    }
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogWarning($"Failed reading custom BossArena.cgp override, falling back to embedded layout: {ex.Message}");
                }
            }

            _cachedPattern = ParsePattern(contentToParse, "BOSS_ARENA.cgp");
            if (_cachedPattern != null)
            {
                // Keeps the runtime-created asset from being unloaded as unused while it is held
                // here.
                _cachedPattern.hideFlags = HideFlags.DontUnloadUnusedAsset;
            }

            return _cachedPattern;
        }

        private static ArenaPattern ParsePattern(string rawText, string patternName)
        {
            if (string.IsNullOrEmpty(rawText))
            {
                return null;
            }

            // CRLF and lone CR both become LF, so text with any line-ending style splits into the
            // same rows.
            string normalized = rawText.Replace("\r\n", "\n").Replace("\r", "\n");
            string[] lines = normalized.Split('\n');
            // At least 33 lines are needed: rows 0 to 15 are heights, row 16 is skipped, and rows
            // 17 to 32 are prefabs. Any extra lines are ignored.
            if (lines.Length < 33)
            {
                Plugin.Log.LogError($"BossArena.cgp has {lines.Length} lines instead of 33.");
                return null;
            }

            StringBuilder heightBuilder = new StringBuilder();
            // Each row is trimmed, and rows are joined with LF with no trailing newline, giving 16
            // rows per grid.
            for (int i = 0; i < 16; i++)
            {
                heightBuilder.Append(lines[i].Trim());
                if (i != 15)
                {
                    heightBuilder.Append('\n');
                }
            }

            StringBuilder prefabBuilder = new StringBuilder();
            for (int i = 17; i < 33; i++)
            {
                prefabBuilder.Append(lines[i].Trim());
                if (i != 32)
                {
                    prefabBuilder.Append('\n');
                }
            }

            ArenaPattern pattern = ScriptableObject.CreateInstance<ArenaPattern>();
            pattern.name = patternName;
            pattern.heights = heightBuilder.ToString();
            pattern.prefabs = prefabBuilder.ToString();
            return pattern;
        }
    }
}
