/*
 * Runs whole sync jobs through the SyncApi singleton between two temporary folders and checks the
 * files on disk afterwards. Each test gets fresh left and right folders, given a replica id in the
 * constructor and deleted with their contents in Dispose. Run queues a TestJob and blocks on its
 * Done event, which the job sets when IsSyncing turns false, so asserts read the folders only
 * after the job has ended. The tests cover two-way and one-way copying, deletions, excluded
 * attributes, stopping mid-run, a locked id file, unreadable metadata, a missing id and the
 * replica id helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SyncApi.Interfaces;
using SyncApi.Internal;
using SyncApi.Vo;
using Xunit;

namespace Tests
{
    public class SyncApiTests : IDisposable
    {
        /// <summary>
        /// xunit builds a new instance for every test, so each test has its own pair of folders.
        /// </summary>
        private readonly string _left = Directory.CreateTempSubdirectory("left").FullName;
        private readonly string _right = Directory.CreateTempSubdirectory("right").FullName;

        public SyncApiTests()
        {
            // A folder needs a replica id before a job can sync it; the failing-pair test shows a
            // job ending in error once the right folder's id is gone.
            SyncApi.SyncApi.CreateOrGetReplicaId(_left);
            SyncApi.SyncApi.CreateOrGetReplicaId(_right);
        }

        public void Dispose()
        {
            Directory.Delete(_left, true);
            Directory.Delete(_right, true);
        }

        private TestJob Run(SyncDirection direction, FileAttributes excluded = FileAttributes.None)
        {
            var job = new TestJob(_left, _right, direction) { ExcludedAttributes = excluded };
            SyncApi.SyncApi.Instance.AddJob(job);
            // Thirty seconds bounds a hung job; Done is set whenever the job stops syncing,
            // whether it succeeded or not.
            Assert.True(job.Done.Wait(TimeSpan.FromSeconds(30)));
            return job;
        }

        [Fact]
        public void TwoWayJobCopiesNewFilesBothWays()
        {
            File.WriteAllText(Path.Combine(_left, "a.txt"), "a");
            Directory.CreateDirectory(Path.Combine(_right, "sub"));
            File.WriteAllText(Path.Combine(_right, "sub", "b.txt"), "b");

            // The two-way run must copy a.txt to the right and create sub with b.txt on the left.
            var job = Run(SyncDirection.DownloadAndUpload);

            Assert.True(job.Success);
            Assert.False(job.IsSyncing);
            Assert.Equal("a", File.ReadAllText(Path.Combine(_right, "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(_left, "sub", "b.txt")));
        }

        [Theory]
        [InlineData(SyncDirection.Upload)]
        [InlineData(SyncDirection.Download)]
        public void OneWayJobCopiesOnlyItsWay(SyncDirection direction)
        {
            File.WriteAllText(Path.Combine(_left, "left.txt"), "l");
            File.WriteAllText(Path.Combine(_right, "right.txt"), "r");

            Assert.True(Run(direction).Success);

            // Upload moves only left.txt to the right; Download moves only right.txt to the left.
            Assert.Equal(direction == SyncDirection.Upload, File.Exists(Path.Combine(_right, "left.txt")));
            Assert.Equal(direction == SyncDirection.Download, File.Exists(Path.Combine(_left, "right.txt")));
        }

        [Fact]
        public void FileDeletedOnOneSideIsDeletedOnTheOtherAtTheNextSync()
        {
            File.WriteAllText(Path.Combine(_left, "a.txt"), "a");
            Run(SyncDirection.DownloadAndUpload);
            Assert.True(File.Exists(Path.Combine(_right, "a.txt")));

            File.Delete(Path.Combine(_left, "a.txt"));
            // The first run stored metadata for both sides, so this run sees a.txt as deleted on
            // the left rather than new on the right, and deletes it there.
            Run(SyncDirection.DownloadAndUpload);

            Assert.False(File.Exists(Path.Combine(_right, "a.txt")));
        }

        [Fact]
        public void OneWayRunKeepsTheReceivingSidesChangesForARunTheOtherWay()
        {
            File.WriteAllText(Path.Combine(_left, "old.txt"), "o");
            Run(SyncDirection.DownloadAndUpload);
            Directory.CreateDirectory(Path.Combine(_right, "photos"));
            File.WriteAllText(Path.Combine(_right, "photos", "p2.jpg"), "p");
            File.Delete(Path.Combine(_right, "old.txt"));

            // Upload does not send the right side's new photo or its deletion; that side keeps its
            // former state for those paths, so they still count as changes.
            Run(SyncDirection.Upload);
            Assert.False(File.Exists(Path.Combine(_left, "photos", "p2.jpg")));
            // The Download run finds both changes again: the photo reaches the left and old.txt is
            // deleted there.
            Run(SyncDirection.Download);

            Assert.Equal("p", File.ReadAllText(Path.Combine(_left, "photos", "p2.jpg")));
            Assert.False(File.Exists(Path.Combine(_left, "old.txt")));
        }

        [Fact]
        public void OnlyTheJobsExcludedAttributesKeepFilesWhereTheyAre()
        {
            var hidden = Path.Combine(_left, ".hidden");
            File.WriteAllText(hidden, "h");
            File.SetAttributes(hidden, FileAttributes.Hidden);
            var readOnly = Path.Combine(_left, "readonly.txt");
            File.WriteAllText(readOnly, "r");
            File.SetAttributes(readOnly, FileAttributes.ReadOnly);

            // Only Hidden is excluded, so the hidden file stays while the read-only one is copied.
            Run(SyncDirection.Upload, FileAttributes.Hidden);

            Assert.False(File.Exists(Path.Combine(_right, ".hidden")));
            Assert.True(File.Exists(Path.Combine(_right, "readonly.txt")));
        }

        [Fact]
        public void StopJobDuringARunEndsItWithoutSuccess()
        {
            // A hundred files give the run enough steps for the stop to land before all of them
            // are copied.
            for (var i = 0; i < 100; i++)
                File.WriteAllText(Path.Combine(_left, i + ".txt"), "x");
            // StopAtFirstProgress makes the Progress setter request a stop on the first positive
            // value.
            var job = new TestJob(_left, _right, SyncDirection.Upload) { ShowProgress = true, StopAtFirstProgress = true };

            SyncApi.SyncApi.Instance.AddJob(job);

            Assert.True(job.Done.Wait(TimeSpan.FromSeconds(30)));
            Assert.False(job.Success);
            // A canceled run is no success, and fewer than all hundred files reached the right
            // side.
            Assert.True(Directory.GetFiles(_right, "*.txt").Length < 100);
        }

        [Fact]
        public void IdFileThatAnotherProgramReadsIsReadAndSynced()
        {
            var id = SyncApi.SyncApi.GetReplicaId(_right);
            File.WriteAllText(Path.Combine(_left, "a.txt"), "a");

            // The replica id file is held open for reading with FileShare.Read; the id must still
            // be read and an upload must still succeed.
            using (new FileStream(Path.Combine(_right, "TalnoRexFolderId"), FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Assert.Equal(id, SyncApi.SyncApi.GetReplicaId(_right));
                Assert.True(Run(SyncDirection.Upload).Success);
            }
            Assert.True(File.Exists(Path.Combine(_right, "a.txt")));
        }

        [Fact]
        public void PairThatCannotSyncEndsTheJobWithoutSuccess()
        {
            // Unreadable text where the left replica's metadata is kept, under local application
            // data in a folder named by its replica id, makes the pair unable to sync.
            var metadata = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Obrotia", "SyncApi", SyncApi.SyncApi.GetReplicaId(_left).ToString(), "filesync.metadata");
            Directory.CreateDirectory(Path.GetDirectoryName(metadata));
            File.WriteAllText(metadata, "not the provider's metadata");
            try
            {
                var job = Run(SyncDirection.Upload);
                Assert.False(job.Success);
                // The job ends with the generic error status instead of success.
                Assert.Equal(SyncApi.SyncApi.StatusError, job.StatusMessage);
            }
            finally
            {
                File.Delete(metadata);
            }

            // Removing the right folder's id gives a second pair that cannot sync, with the same
            // error status.
            Assert.True(SyncApi.SyncApi.DeleteReplicaId(SyncApi.SyncApi.GetReplicaId(_right).ToString(), _right));
            var withoutId = Run(SyncDirection.Upload);
            Assert.False(withoutId.Success);
            Assert.Equal(SyncApi.SyncApi.StatusError, withoutId.StatusMessage);
        }

        [Fact]
        public void DeleteReplicaIdRefusesAFolderWithAnotherId()
        {
            var id = SyncApi.SyncApi.GetReplicaId(_left).ToString();

            // An id that differs from the folder's own is refused and the id stays; the matching
            // id removes it, after which GetReplicaId returns Guid.Empty.
            Assert.False(SyncApi.SyncApi.DeleteReplicaId(Guid.NewGuid().ToString(), _left));
            Assert.Equal(id, SyncApi.SyncApi.GetReplicaId(_left).ToString());
            Assert.True(SyncApi.SyncApi.DeleteReplicaId(id, _left));
            Assert.Equal(Guid.Empty, SyncApi.SyncApi.GetReplicaId(_left));
        }

        [Fact]
        public void IsFolderEmptyIgnoresTheReplicaIdFile()
        {
            // The new folder holds only its replica id file, which IsFolderEmpty does not count.
            Assert.True(SyncApi.SyncApi.IsFolderEmpty(_left));

            File.WriteAllText(Path.Combine(_left, "a.txt"), "a");

            Assert.False(SyncApi.SyncApi.IsFolderEmpty(_left));
        }

        /// <summary>
        /// ISyncJob over one left-right entry that turns the job's status updates into test
        /// signals: Done for the end of the run and, if asked, a stop on the first progress.
        /// </summary>
        private class TestJob : ISyncJob
        {
            private readonly string _leftPath;
            private readonly string _rightPath;
            private readonly SyncDirection _direction;
            private bool _isSyncing;
            private double _progress;

            public TestJob(string left, string right, SyncDirection direction)
            {
                _leftPath = left;
                _rightPath = right;
                _direction = direction;
            }

            public ManualResetEventSlim Done { get; } = new ManualResetEventSlim();
            public bool StopAtFirstProgress { get; set; }
            public bool ShowProgress { get; set; }
            public ulong Id { get; set; }
            public string StatusMessage { get; set; }
            public string StatusLastFile { get; set; }
            public bool Success { get; set; }
            public Dictionary<string, List<SyncError>> ErrorsDictionary { get; set; }
            public FileAttributes ExcludedAttributes { get; set; }
            public bool UseShadowCopy { get; set; }

            public bool IsSyncing
            {
                get { return _isSyncing; }
                set
                {
                    _isSyncing = value;
                    // A ManualResetEventSlim stays set once set, so later waits return at once.
                    if (!value) Done.Set();
                }
            }

            public double Progress
            {
                get { return _progress; }
                set
                {
                    _progress = value;
                    // Zero progress is ignored; clearing the flag first keeps later progress
                    // updates from stopping the job again.
                    if (!StopAtFirstProgress || value <= 0) return;
                    StopAtFirstProgress = false;
                    SyncApi.SyncApi.Instance.StopJob(this);
                    // The stop is asked for on another thread; the run goes on until it arrives.
                    SpinWait.SpinUntil(() => StatusMessage == SyncApi.SyncApi.StatusCanceling, 5000);
                    // After the status shows canceling, the pause holds this progress update a
                    // little longer before the run goes on.
                    Thread.Sleep(100);
                }
            }

            public SyncDirection GetDirection() => _direction;
            public string GetLeftLocation() => _leftPath;
            public string GetRightLocation() => _rightPath;

            /// <summary>
            /// A single entry pairs the two folders, so the job syncs them as a whole.
            /// </summary>
            public List<ISyncEntry> GetSyncEntries() => new List<ISyncEntry> { new Entry(_leftPath, _rightPath) };
        }

        private record Entry(string Source, string Sink) : ISyncEntry
        {
            public string GetSource() => Source;
            public string GetSink() => Sink;
        }
    }
}
