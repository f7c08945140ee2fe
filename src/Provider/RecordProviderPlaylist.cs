/*
 * Downloads a playlist from URL with UnityWebRequest and turns its lines into Record objects in
 * the Records list. Loading starts in load(), which picks the M3U or PLS coroutine from the URL's
 * extension. The coroutine fetches the text, reports transport failures through onErrorProvider
 * and otherwise passes the body to the matching parser. Each parser builds an M3UEntry or PLSEntry
 * per track, wraps it in a Record with the LoadTag and ReadFileSize settings, keeps it only if its
 * audio format is known, and then raises onRecordsChange. The URL is persisted in CTPlayerPrefs
 * under a per-instance key, read in Awake and written in OnDestroy.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Networking;
using Crosstales.DJ.Model;
using Crosstales.Common.Util;
using Crosstales.DJ.Model.Enum;
using Crosstales.DJ.Util;

namespace Crosstales.DJ.Provider {
    /// <summary>Simple provider for a playlist with records.</summary>
    [HelpURL("https://docs.example/api/class_record_provider_playlist.html")]
    public class RecordProviderPlaylist : BaseRecordProviderDB {
        #region Variables

        /// <summary>
        /// Serialized playlist location. Awake replaces it with the stored preference when one
        /// exists, so once a value has been saved, the inspector setting is overridden at startup.
        /// </summary>
        [Tooltip("URL to a playlist file containing the records."), SerializeField, FormerlySerializedAs("URL"), Header("Specific Settings")]
        private string url;

        /// <summary>
        /// This event and the error event below are handed to the base class through the
        /// onRecordsChanged and onErrorProviderInfo overrides.
        /// </summary>
        [Header("Events")] public RecordsChangeEvent OnRecordsChanged;
        public ErrorProviderEvent OnErrorProviderInfo;
        /// <summary>
        /// Built in Awake from the instance uid, so each provider stores its own URL; OnDestroy
        /// writes under this key.
        /// </summary>
        private string KEY_URL;
        /// <summary>
        /// The separator arrays are static, so every Split call reuses one array instead of
        /// allocating a new one.
        /// </summary>
        private static readonly char[] splitCharColon = new char[] { ':' };
        private static readonly char[] splitCharComma = new char[] { ',' };
        private static readonly char[] splitCharEquals = new char[] { '=' };
        /// <summary>
        /// UnityWebRequest.timeout is in seconds, so each download is abandoned after 20 seconds.
        /// </summary>
        private const int timeout = 20;
        #endregion


        #region Properties

        /// <summary>URL to a playlist file containing the records.</summary>
        public string URL {
            get {
                return url;
            }
            // Assigning triggers an immediate reload when auto-update is enabled for the current
            // context: AutoUpdate outside the editor and AutoUpdateInEditor inside it. Otherwise
            // only the field changes.
            set {
                url = value;
                if ((!Common.Util.BaseHelper.isEditorMode && AutoUpdate) ||
                    (Common.Util.BaseHelper.isEditorMode && AutoUpdateInEditor)) {
                    Load(false);
                }
            }
        }
        /// <summary>Returns the current events OnRecordsChange.</summary>
        protected override RecordsChangeEvent onRecordsChanged {
            get {
                return OnRecordsChanged;
            }
        }
        /// <summary>Returns the current events OnErrorProviderInfo.</summary>
        protected override ErrorProviderEvent onErrorProviderInfo {
            get {
                return OnErrorProviderInfo;
            }
        }

        /// <summary>Returns the format for the playlist.</summary>
        /// <returns>Format for the playlist.</returns>
        public PlayListFormat Format {
            // Decided purely by how the URL ends, ignoring case: 'mix.PLS' gives PLS, 'a.m3u' or
            // 'a.M3U8' give M3U, and anything else, including an extension followed by a query
            // string, gives UNKNOWN. An empty URL also logs a warning each time this is read.
            get {
                if (!string.IsNullOrEmpty(url)) {
                    if (url.EndsWith(".pls", StringComparison.OrdinalIgnoreCase)) {
                        return PlayListFormat.PLS;
                    }
                    if (url.EndsWith(".m3u", StringComparison.OrdinalIgnoreCase) || url.EndsWith(".m3u8", StringComparison.OrdinalIgnoreCase)) {
                        return PlayListFormat.M3U;
                    }
                }
                else {
                    Debug.LogWarning("'URL' is null or empty! Could not determine playlist format!", this);
                }

                return PlayListFormat.UNKNOWN;
            }
        }

        #endregion


        #region MonoBehaviour methods

        /// <summary>Awake this instance.</summary>
        protected override void Awake() {
            // Runs the base setup first, then derives the per-instance key; a stored URL takes
            // precedence over the serialized one.
            base.Awake();

            KEY_URL = Constants.KEY_PREFIX + uid + "_URL";
            if (CTPlayerPrefs.HasKey(KEY_URL)) {
                url = CTPlayerPrefs.GetString(KEY_URL);
            }
        }

        /// <summary>
        /// Writes the current URL under the key from Awake and saves the preferences, so the next
        /// Awake with the same uid restores it.
        /// </summary>
        private void OnDestroy() {
            CTPlayerPrefs.SetString(KEY_URL, url);

            CTPlayerPrefs.Save();
        }

        #endregion


        #region Private methods

        /// <summary>
        /// Only M3U selects the M3U reader. PLS and UNKNOWN both go to the PLS reader, whose
        /// first-line check rejects text that does not start with the '[playlist]' header.
        /// </summary>
        protected override void load() {
            StartCoroutine(Format == PlayListFormat.M3U ? readFileM3U() : readFilePLS());
        }

        /// <summary>Load the m3u file.</summary>
        private IEnumerator readFileM3U() {
            // An empty URL only logs a warning; Records stay as they were and no records change
            // event is raised.
            if (!string.IsNullOrEmpty(url)) {
                if (Config.DEBUG) {
                    Debug.Log("URL: " + url, this);
                }

                // The request uses the trimmed URL, and the using block disposes it after the
                // coroutine resumes, on both the error path and the success path.
                using (UnityWebRequest www = UnityWebRequest.Get(url.Trim())) {
                    www.timeout = timeout;
                    www.downloadHandler = new DownloadHandlerBuffer();


                    // Suspends the coroutine until the download completes or the timeout expires.
                    yield return www.SendWebRequest();

                    // Connection and HTTP protocol failures are stored in errorMessage, logged and
                    // passed to onErrorProvider, and the parser is not called, so the previous
                    // Records remain.
                    if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError) {
                        errorMessage = "Could not load playlist file: '" + url + "'" + Environment.NewLine + www.error + Environment.NewLine + "Did you set the correct 'Url'?";
                        Debug.LogError(errorMessage, this);
                        onErrorProvider(errorMessage);
                    }
                    else {
                        // Any other result passes the buffered body text to the parser.
                        parseM3U(www.downloadHandler.text);
                    }
                }
            }
            else {
                Debug.LogWarning("'Url' is null or empty!" + Environment.NewLine + "Please add a valid url.", this);
            }
        }

        /// <summary>
        /// Empty text, a local path that GetFullPath rejects, or text with no lines all return
        /// before Records is touched, leaving the previous list in place with no change event.
        /// </summary>
        private void parseM3U(string text) {
            if (string.IsNullOrEmpty(text)) {
                Debug.LogWarning("'text' is null!", this);
                return;
            }

            string playlistPath = null;
            string playlistDir = null;
            if (url != null) {
                try {
                    if (!url.StartsWith("http://") && !url.StartsWith("https://") && !url.StartsWith("file://")) {
                        playlistPath = Path.GetFullPath(url);
                        playlistDir = Path.GetDirectoryName(url);
                    }
                }
                catch (Exception e) {
                    Debug.LogWarning(string.Format("Failed to determine parent directory for .m3u file: {0} - {1}", url, e));
                    return;
                }
            }

            List<string> lines = BaseHelper.SplitStringToLines(text);

            if (lines.Count == 0) {
                Debug.LogWarning("Url'" + url + "' does not contain records!", this);
                return;
            }

            bool isExtendedM3U = false;

            // Duration and title tags are read only when the trimmed first line equals the
            // extended-format marker; otherwise tag lines are skipped like comments.
            if (lines[0].Trim().CTEquals(Constants.M3U_EXT_ID)) {
                isExtendedM3U = true;

                if (Config.DEBUG)
                    Debug.Log("Reading 'extended' m3u playlist...");
            }

            // Cleared only after the checks above pass, so the list is rebuilt from scratch for
            // this playlist.
            Records.Clear();

            // Each outer pass builds one entry. The inner loop consumes the leading tag lines, the
            // line it stops on is the record line, and the outer i++ then moves past that line.
            for (int i = 0; i < lines.Count; i++) {
                M3UEntry entry = new M3UEntry();
                string line = null;

                // tags
                for (; i < lines.Count; i++) {
                    line = lines[i];

                    // A blank line or a line not starting with '#' ends the tag run. A blank line
                    // then produces no record, so tags read before it are dropped together with
                    // this entry.
                    if (string.IsNullOrEmpty(line) || !line.StartsWith("#")) {
                        break; // until next records
                    }

                    if (isExtendedM3U && line.StartsWith(Constants.M3U_EXT_INF_ID)) {
                        // A tag line '<tag>:123,My Song' splits on ':' into '<tag>' and '123,My
                        // Song', then on ',' into '123' and 'My Song', giving Length 123 and Title
                        // 'My Song'. Without a part after the comma, both fields stay unset.
                        string[] split = line.Split(splitCharColon, StringSplitOptions.RemoveEmptyEntries);
                        if (split.Length > 1) {
                            string[] split2 = split[1].Split(splitCharComma, StringSplitOptions.RemoveEmptyEntries);
                            if (split2.Length > 1) {
                                // TryParse writes 0 into Length when the text is not a valid
                                // integer.
                                Int32.TryParse(split2[0], out entry.Length);
                                entry.Title = split2[1];
                            }
                        }
                    }
                }

                // Reached when the text ends with tag lines; they belong to no record and are
                // discarded.
                if (i >= lines.Count) {
                    break;
                }

                line = lines[i];

                // records
                if (!string.IsNullOrEmpty(line)) {
                    string filepath = line.Trim();

                    if (!string.IsNullOrEmpty(filepath)) {
                        // Relative paths are resolved against the playlist's folder: for a URL of
                        // 'music/list.m3u', the line 'a.mp3' becomes 'music/a.mp3' with the
                        // platform separator. Rooted paths, and all paths when no folder was
                        // derived, are kept as written.
                        if (playlistPath != null && playlistDir != null) {
                            if (Path.IsPathRooted(filepath)) {
                                entry.FilePath = filepath;
                            }
                            else {
                                entry.FilePath = Path.Combine(playlistDir, filepath);
                            }
                        }
                        else {
                            entry.FilePath = filepath;
                        }

                        // The Record is built with the provider's LoadTag and ReadFileSize
                        // settings and kept only if its format is recognised; rejected records are
                        // logged only in debug mode.
                        Record record = new Record(entry, LoadTag, ReadFileSize);

                        if (record.Format != AudioFormat.UNKNOWN) {
                            Records.Add(record);

                            if (Common.Util.BaseConstants.DEV_DEBUG) {
                                Debug.Log("Record added: " + record, this);
                            }
                        }
                        else if (Config.DEBUG) {
                            Debug.LogWarning("Record was invalid: " + record, this);
                        }
                    }
                }
            }

            // Raised once after the list is rebuilt, even if no record was accepted.
            onRecordsChange();
        }

        /// <summary>Load PLS file.</summary>
        private IEnumerator readFilePLS() {
            // Performs the same fetch and error handling as readFileM3U, but ends in parsePLS.
            if (!string.IsNullOrEmpty(url)) {
                if (Config.DEBUG) {
                    Debug.Log("URL: " + url, this);
                }

                using (UnityWebRequest www = UnityWebRequest.Get(url.Trim())) {
                    www.timeout = timeout;
                    www.downloadHandler = new DownloadHandlerBuffer();

                    yield return www.SendWebRequest();

                    if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError) {
                        errorMessage = "Could not load playlist file: '" + url + "'" + Environment.NewLine + www.error + Environment.NewLine + "Did you set the correct 'Url'?";
                        Debug.LogError(errorMessage, this);
                        onErrorProvider(errorMessage);
                    }
                    else {
                        parsePLS(www.downloadHandler.text);
                    }
                }
            }
            else {
                Debug.LogWarning("'Url' is null or empty!" + Environment.NewLine + "Please add a valid url.", this);
            }
        }

        /// <summary>
        /// Walks the lines with a manual index. Each line containing the file marker starts an
        /// entry, and the one or two lines after it are read as title and length in either order.
        /// Any line that is not consumed is examined again on the next pass.
        /// </summary>
        private void parsePLS(string text) {
            if (!string.IsNullOrEmpty(text)) {
                var lines = BaseHelper.SplitStringToLines(text, true);

                if (lines.Count > 0) {
                    // Records is cleared before the header check, so text without the header ends
                    // with an empty list and a change event.
                    Records.Clear();

                    int i = 0;
                    while (i < lines.Count) {
                        string line = lines[i].Trim();

                        // Only the first line, trimmed, is checked for the header.
                        if (i == 0 && !line.CTEquals("[playlist]")) {
                            Debug.LogWarning("File is not in the PLS-format!", this);
                            break;
                        }

                        if (line.CTContains(Constants.PLS_FILE_ID)) {
                            PLSEntry entry = new PLSEntry();

                            // Trace: a file line '…=song.mp3', then a title line '…=Song', then a
                            // length line '…=200' give FilePath 'song.mp3', Title 'Song' and
                            // Length 200, and i ends on the line after the length line.
                            var split = line.Split(splitCharEquals, StringSplitOptions.RemoveEmptyEntries);
                            if (split.Length > 1) {
                                entry.FilePath = split[1];

                                if (i + 1 < lines.Count) {
                                    i++;
                                    line = lines[i];

                                    // Title first. A following length line is optional; when it is
                                    // missing or malformed, i stays on that line so the next pass
                                    // re-examines it, for example as the next file line.
                                    if (line.CTContains(Constants.PLS_TITLE_ID)) {
                                        split = line.Split(splitCharEquals, StringSplitOptions.RemoveEmptyEntries);
                                        if (split.Length > 1) {
                                            entry.Title = split[1];

                                            if (i + 1 < lines.Count) {
                                                i++;
                                                line = lines[i];

                                                if (line.CTContains(Constants.PLS_LENGTH_ID)) {
                                                    split = line.Split(splitCharEquals, StringSplitOptions.RemoveEmptyEntries);
                                                    if (split.Length > 1) {
                                                        Int32.TryParse(split[1], out entry.Length);
                                                        // Steps past the length line, the last line this
                                                        // entry consumes.
                                                        i++;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else if (line.CTContains(Constants.PLS_LENGTH_ID)) {
                                        // Length before title is also accepted; the title line is
                                        // consumed only when it matches.
                                        split = line.Split(splitCharEquals, StringSplitOptions.RemoveEmptyEntries);
                                        if (split.Length > 1) {
                                            Int32.TryParse(split[1], out entry.Length);

                                            if (i + 1 < lines.Count) {
                                                i++;
                                                line = lines[i];

                                                if (line.CTContains(Constants.PLS_TITLE_ID)) {
                                                    split = line.Split(splitCharEquals, StringSplitOptions.RemoveEmptyEntries);
                                                    if (split.Length > 1) {
                                                        entry.Title = split[1];
                                                        i++;
                                                    }
                                                }
                                                else {
                                                    // The non-matching line stays at index i and is
                                                    // examined again on the next pass.
                                                    Debug.Log("titlenot found: " + line, this);
                                                }
                                            }
                                        }
                                    }
                                    else {
                                        // The line after the file line is neither a title nor a
                                        // length. i already points at it, so it is re-examined,
                                        // and the entry is kept with only a path.
                                        Debug.Log("No entries found: " + line, this);
                                    }
                                }
                                else {
                                    // The file line was the last line; moving past it ends the
                                    // loop after this entry is added.
                                    i++;
                                }

                                // A Record is created whenever a path was found, even without a
                                // title or length.
                                if (!string.IsNullOrEmpty(entry.FilePath)) {
                                    Record record = new Record(entry, LoadTag, ReadFileSize);

                                    if (record.Format != AudioFormat.UNKNOWN) {
                                        Records.Add(record);

                                        if (Common.Util.BaseConstants.DEV_DEBUG) {
                                            Debug.Log("Record added: " + record, this);
                                        }
                                    }
                                    else if (Config.DEBUG) {
                                        Debug.LogWarning("Record was invalid: " + record, this);
                                    }
                                }
                            }
                            else {
                                // A file line with nothing after '=' yields no entry and is
                                // skipped.
                                Debug.LogWarning(entry + ": No path found for 'file': " + line, this);
                                i++;
                            }
                        }
                        else {
                            // Any other line, including the header, is skipped.
                            i++;
                        }
                    }

                    // Raised after the loop, also when the header check failed and the list is
                    // empty.
                    onRecordsChange();
                }
                else {
                    Debug.LogWarning("Url '" + url + "' does not contain records!", this);
                }
            }
            else {
                Debug.LogWarning("'text' is null!", this);
            }
        }

#endregion
    }
}
