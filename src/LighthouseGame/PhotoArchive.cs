/*
 * Keeps a persistent archive of the highest-priced run photos and a best score, as a JSON manifest
 * plus one JPEG per photo named by its id. The constructor loads the manifest, falls back to a
 * backup when it is unreadable, and then normalizes the score and photo list through Ordered.
 * Record writes the image first and the manifest second, and it restores the in-memory list if the
 * save fails. Only after a successful save does it prune images that neither the manifest nor its
 * backup lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace LighthouseGame
{
    [Serializable]
    public sealed class ArchivedPhoto
    {
        public string Id, Label;
        public int Price;
        public long Captured;
        public List<PhotoSubject> Subjects = new List<PhotoSubject>();
    }

    [Serializable]
    public sealed class PhotoArchiveData
    {
        public int Version = 1, Best;
        public List<ArchivedPhoto> Photos = new List<ArchivedPhoto>();
    }

    public sealed class PhotoArchive
    {
        public const int Capacity = 20;
        readonly string _directory, _manifest;
        /// <summary>
        /// Once set, Record and Save refuse every image and manifest write.
        /// </summary>
        bool _readOnly;
        public string Error { get; private set; }
        /// <summary>
        /// Starts empty, so a missing manifest means a fresh archive.
        /// </summary>
        public PhotoArchiveData Data { get; private set; } = new PhotoArchiveData();
        public PhotoArchive(string directory, int legacyBest)
        {
            _directory = directory; _manifest = Path.Combine(directory, "archive.json");
            try { if (File.Exists(_manifest)) Data = Read(_manifest); }
            catch (Exception exception)
            {
                // A NotSupportedException from Read means a newer format, so this archive stays
                // read-only and never overwrites that file. Other errors still allow writes after
                // recovery.
                _readOnly = exception is NotSupportedException; Error = "Архив повреждён. Исходный файл сохранён.";
                // Any failure while loading the backup or copying the bad manifest aside under a
                // tick-stamped name makes the archive read-only.
                try { if (File.Exists(_manifest + ".bak")) Data = Read(_manifest + ".bak"); File.Copy(_manifest, _manifest + ".corrupt-" + DateTime.UtcNow.Ticks); }
                catch { _readOnly = true; }
                Debug.LogWarning(Error + " " + exception.Message);
            }
            // For example, a legacyBest of 120 and a stored Best of -5 give max(120, max(0, -5)) =
            // 120.
            Data.Best = Math.Max(legacyBest, Math.Max(0, Data.Best));
            Data.Photos = Ordered(Data.Photos);
        }
        static PhotoArchiveData Read(string path)
        {
            var data = JsonUtility.FromJson<PhotoArchiveData>(File.ReadAllText(path));
            // The version is checked first so that newer files raise NotSupportedException, which
            // the constructor handles differently from InvalidDataException.
            if (data != null && data.Version > 1) throw new NotSupportedException("Newer photo archive format.");
            if (data == null || data.Version != 1 || data.Photos == null) throw new InvalidDataException("Unknown photo archive format.");
            return data;
        }
        public static List<ArchivedPhoto> Ordered(IEnumerable<ArchivedPhoto> photos)
        {
            // Drops nulls, non-positive prices and ids that are not 32-hex-digit GUIDs, and keeps
            // the first entry for each id. Prices 50, 80 (at t2) and 80 (at t1) come out as 80 at
            // t1, then 80 at t2, then 50, capped at Capacity.
            return (photos ?? Enumerable.Empty<ArchivedPhoto>()).Where(photo => photo != null && photo.Price > 0 && Guid.TryParseExact(photo.Id, "N", out Guid _)).GroupBy(photo => photo.Id).Select(group => group.First()).OrderByDescending(photo => photo.Price).ThenBy(photo => photo.Captured).ThenBy(photo => photo.Id).Take(Capacity).ToList();
        }
        public bool Record(BlockoutShot shot, int score, bool isRun)
        {
            if (!isRun || shot == null || !shot.Image) return false;
            Data.Best = Math.Max(Data.Best, score);
            // The list is sorted by price descending, so the last entry is the cheapest. A shot
            // that cannot beat it in a full archive is not kept, but the best score is still
            // saved.
            if (shot.Price <= 0 || (Data.Photos.Count >= Capacity && shot.Price <= Data.Photos[Data.Photos.Count - 1].Price)) return Save();
            var photo = new ArchivedPhoto { Id = Guid.NewGuid().ToString("N"), Label = shot.Label, Price = shot.Price, Captured = DateTime.UtcNow.Ticks, Subjects = shot.Subjects.Select(s => new PhotoSubject { Key = s.Key, Label = s.Label, Price = s.Price }).ToList() };
            if (_readOnly) return false;
            try
            {
                Directory.CreateDirectory(_directory);
                // The image reaches its final name only when fully written, and it is written
                // before the manifest, so the manifest never lists an absent file.
                string path = ImagePath(photo); File.WriteAllBytes(path + ".tmp", shot.Image.EncodeToJPG(92)); File.Move(path + ".tmp", path);
                var previous = Data.Photos; Data.Photos = Ordered(previous.Concat(new[] { photo }));
                // Rolling back keeps memory in step with the manifest on disk.
                if (!Save()) { Data.Photos = previous; return false; }
                PruneImages(); return true;
            }
            catch (Exception exception) { Error = "Снимок не сохранён: " + exception.Message; return false; }
        }
        public void RecordBest(int score)
        { if (score <= Data.Best) return; Data.Best = score; Save(); }
        bool Save()
        {
            if (_readOnly) return false;
            try { MenuFiles.WriteAtomic(_manifest, JsonUtility.ToJson(Data, true)); Error = null; return true; }
            catch (Exception exception) { Error = "Архив не сохранён: " + exception.Message; return false; }
        }
        /// <summary>
        /// The strict id format keeps the result a plain file name inside the archive directory.
        /// </summary>
        string ImagePath(ArchivedPhoto photo) { if (!Guid.TryParseExact(photo.Id, "N", out Guid _)) throw new InvalidDataException("Invalid photo id."); return Path.Combine(_directory, photo.Id + ".jpg"); }
        public Texture2D LoadImage(ArchivedPhoto photo)
        {
            Texture2D texture = null;
            // LoadImage resizes the 2x2 placeholder texture to the decoded image.
            try { string path = ImagePath(photo); if (!File.Exists(path)) return null; texture = new Texture2D(2, 2, TextureFormat.RGB24, false); if (texture.LoadImage(File.ReadAllBytes(path))) return texture; }
            catch (Exception exception) { Debug.LogWarning("Archive image unavailable: " + exception.Message); }
            // A texture that failed to decode is destroyed rather than left allocated.
            if (texture) UnityEngine.Object.Destroy(texture);
            return null;
        }
        void PruneImages()
        {
            var keep = new HashSet<string>(Data.Photos.Select(photo => photo.Id));
            // Photos still listed in the backup manifest keep their images, so falling back to the
            // backup never points at deleted files. A backup that fails to read skips the pruning;
            // the photo is saved all the same.
            try { if (File.Exists(_manifest + ".bak")) foreach (var photo in Ordered(Read(_manifest + ".bak").Photos)) keep.Add(photo.Id); }
            catch (Exception) { return; }
            // Only files whose names parse as GUIDs are candidates, so other JPEGs in the
            // directory are left alone.
            foreach (string file in Directory.EnumerateFiles(_directory, "*.jpg")) { string id = Path.GetFileNameWithoutExtension(file); if (Guid.TryParseExact(id, "N", out Guid _) && !keep.Contains(id)) File.Delete(file); }
        }
    }
}
