// Stand-in for the product's course server (Perform): the project folders it is given, served as courses and zips.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;

namespace WebApi
{
    /// <summary>
    /// One project folder served as a course.
    /// </summary>
    public class Course
    {
        /// <summary>
        /// Folder name: the course id in the download URL (vpid).
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Number of the course (xpid): thumbnail and leaderboard requests name it.
        /// </summary>
        public int Number { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Standalone { get; set; }
        public bool Android { get; set; }
        public bool Ios { get; set; }
        public bool Web { get; set; }
        public string ZipPath { get; set; }
        public long ZipSize { get; set; }
        public string ZipSha1 { get; set; }
        public string ThumbnailPath { get; set; }
    }

    /// <summary>
    /// Reads the courses folder once at start: each sub-folder holding a ProjectInfo.data is zipped
    /// (its content at the zip's root, as the player unzips it) into a temporary folder.
    /// </summary>
    public class CourseLibrary : IDisposable
    {
        private const string PROJECT_INFO_FILE = "ProjectInfo.data";
        private const string MEDIA_FOLDER = "Medias";

        private readonly string _zipFolder;

        public string Name { get; }
        public List<Course> Courses { get; } = new List<Course>();

        public CourseLibrary(string coursesFolder)
        {
            _zipFolder = Path.Combine(Path.GetTempPath(), "WebApi-courses-" + Guid.NewGuid().ToString("N"));
            if (string.IsNullOrEmpty(coursesFolder))
            {
                return;
            }

            var folder = new DirectoryInfo(coursesFolder);
            if (!folder.Exists)
            {
                throw new DirectoryNotFoundException("courses folder not found: " + coursesFolder);
            }
            Name = folder.Name;
            Directory.CreateDirectory(_zipFolder);

            var directories = new List<DirectoryInfo>(folder.GetDirectories());
            directories.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
            foreach (DirectoryInfo directory in directories)
            {
                string infoPath = Path.Combine(directory.FullName, PROJECT_INFO_FILE);
                if (File.Exists(infoPath))
                {
                    Courses.Add(ReadCourse(directory, infoPath, Courses.Count + 1));
                }
            }
        }

        public Course FindById(string id)
        {
            return Courses.Find(c => c.Id == id);
        }

        public Course FindByNumber(string number)
        {
            return Courses.Find(c => c.Number.ToString(System.Globalization.CultureInfo.InvariantCulture) == number);
        }

        private Course ReadCourse(DirectoryInfo directory, string infoPath, int number)
        {
            var course = new Course
            {
                Id = directory.Name,
                Number = number,
                Name = directory.Name,
                Description = string.Empty,
                Standalone = true,
                Android = true,
                Ios = true,
                Web = true
            };

            // A ProjectInfo.data in plain JSON gives name, description, platform and preview; an
            // encrypted one is not read, and the course is offered on every platform (the player
            // checks the platform again when it unzips the project).
            JsonElement? info = JsonText.ReadObject(File.ReadAllText(infoPath));
            if (info.HasValue)
            {
                course.Name = JsonText.GetString(info.Value, "Name") ?? course.Name;
                course.Description = JsonText.GetString(info.Value, "Description") ?? course.Description;
                SetPlatform(course, info.Value);
                course.ThumbnailPath = FindPreview(directory.FullName, info.Value);
            }

            course.ZipPath = Path.Combine(_zipFolder, course.Id + ".zip");
            ZipFile.CreateFromDirectory(directory.FullName, course.ZipPath, CompressionLevel.Fastest, false);
            course.ZipSize = new FileInfo(course.ZipPath).Length;
            using (FileStream stream = File.OpenRead(course.ZipPath))
            {
                course.ZipSha1 = Convert.ToHexString(SHA1.HashData(stream)).ToLowerInvariant();
            }
            return course;
        }

        /// <summary>
        /// Platform of ProjectInfo.data: a number (2 Standalone, 3 IOS, 4 Android, 5 Universal) or,
        /// in older files, a name. Universal is offered everywhere; Editor and Reviewer nowhere.
        /// </summary>
        private static void SetPlatform(Course course, JsonElement info)
        {
            if (!info.TryGetProperty("Platform", out JsonElement platform))
            {
                return;
            }

            string name = platform.ValueKind == JsonValueKind.Number
                ? platform.GetInt32() switch { 0 => "Editor", 1 => "Reviewer", 2 => "Standalone", 3 => "IOS", 4 => "Android", 5 => "Universal", _ => "Editor" }
                : platform.GetString();
            bool universal = name == "Universal";
            course.Standalone = universal || name == "Standalone";
            course.Ios = universal || name == "IOS";
            course.Android = universal || name == "Android";
            course.Web = universal;
        }

        /// <summary>
        /// The preview the player would show for the project: player preview, then first scenario
        /// vignette, then menu background, from the project's Medias folder.
        /// </summary>
        private static string FindPreview(string projectFolder, JsonElement info)
        {
            foreach (string key in new[] { "ProjectPreview", "FirstScenarioVignette", "MenuBackground" })
            {
                string media = JsonText.GetString(info, key);
                if (!string.IsNullOrEmpty(media))
                {
                    string path = Path.Combine(projectFolder, MEDIA_FOLDER, media);
                    return File.Exists(path) ? path : null;
                }
            }
            return null;
        }

        public void Dispose()
        {
            if (Directory.Exists(_zipFolder))
            {
                Directory.Delete(_zipFolder, true);
            }
        }
    }
}
