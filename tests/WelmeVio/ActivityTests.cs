using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using WelmeVio.Activities;
using WelmeVio.Activities.RemoteWrappers;
using WelmeVio.Serialization.UnRemoting;
using Xunit;

namespace WelmeVio.Tests.Core
{
	public class ActivityTests
	{
		[Serializable]
		public class ContextBoundCounter : ContextBoundObject, IUnRemoteSerializable
		{
			public int Count;
			public ContextBoundCounter() { }
			public ContextBoundCounter(SerializationInfo info, StreamingContext context) { }
			void IUnRemoteSerializable.GetObjectData(out string[] members, out object[] data) { UnRemoter.GetObjectData(this, out members, out data); }
			void IUnRemoteSerializable.SetObjectData(MemberInfo[] members, object[] data) { UnRemoter.SetObjectData(this, members, data); }
		}

		[Fact]
		public void ProgressAndFailureOfAChildReachTheListenerOnTheRoot()
		{
			ActivityCollection root = new ActivityCollection("job", "Backup job");
			List<string> heard = new List<string>();
			root.ActivityStatusChanged += (sender, args) => heard.Add(args.SafeActivity.Key + " " + args.SafeActivity.Status);
			root.ActivityProgressChanged += (sender, args) => heard.Add(args.SafeActivity.Key + " at " + ((ActivityProgressive)args.SafeActivity).CurrentProgress);

			ActivityProgressive copy = root.AddActivityProgressive("copy", "Copying files", ProgressType.Percent);
			copy.Start();
			copy.CurrentProgress = 40;
			copy.End(ActivityStatus.Error);

			Assert.Equal(new[] { "copy Executing", "copy at 40", "copy Error" }, heard);
			Assert.Equal(40, copy.CurrentProgress);
			Assert.Equal((40.0).ToString("f1") + "%", copy.ToProgressString());
			Assert.NotEqual(DateTime.MinValue, copy.EndDateTime);
		}

		[Fact]
		public void SuccessReportsTheWholeProgressAndKeysStayUnique()
		{
			ActivityCollection root = new ActivityCollection("job", "Backup job");
			ActivityProgressive files = root.AddActivityProgressive("files", "Files", ProgressType.Steps);
			files.MaxProgress = 50;
			files.CurrentProgress = 40;
			files.End(ActivityStatus.Success);

			Assert.Equal(50, files.CurrentProgress);
			Assert.Equal("50 / 50", files.ToProgressString());
			Assert.Same(files, root["files"]);
			Assert.Throws<ArgumentException>(() => root.AddActivityAtomic("files", "Files again"));
			Assert.Equal(1, root.NumSubActivities);
		}

		[Fact]
		public void ProgressPartsShareOneProgressState()
		{
			ProgressState state = new ProgressState();
			ProgressPart scan = new ProgressPart(10, 250, state);
			for (int i = 0; i < 300; i++)
				scan.Increment();
			Assert.Equal(10, state.Progress);

			ProgressPart copy = new ProgressPart(90, 5, state);
			for (int i = 0; i < 5; i++)
				copy.Increment();
			Assert.Equal(15, state.Progress);

			copy.Complete();
			Assert.Equal(100, state.Progress);
		}

		[Fact]
		public void ChangesInACopiedJobTreeStayInTheCopy()
		{
			ActivityCollection root = new ActivityCollection("job", "Backup job");
			ActivityCollection volume = root.AddActivityCollection("c", "Volume C:");
			volume.AddActivityAtomic("copy", "Copying files");
			List<string> heard = new List<string>();
			root.ActivityStatusChanged += (sender, args) => heard.Add(args.SafeActivity.Key);

			ActivityCollection copy = (ActivityCollection)root.Clone();
			((ActivityCollection)copy["c"])["copy"].Start();

			Assert.Empty(heard);
			Assert.Equal(ActivityStatus.Executing, ((ActivityCollection)copy["c"])["copy"].Status);
		}

		[Fact]
		public void AWrappedCollectionListsTheChildrenItHadBeforeItWasWrapped()
		{
			ActivityCollection root = new ActivityCollection("job", "Backup job");
			root.AddActivityAtomic("scan", "Scanning");
			root.AddActivityAtomic("copy", "Copying files");

			List<string> keys = new List<string>();
			foreach (Activity child in new RemoteActivityCollection(root))
				keys.Add(child.Key);

			Assert.Equal(new[] { "scan", "copy" }, keys);
		}

		[Fact]
		public void AContextBoundObjectWrittenByTheUnRemoterHelperIsReadBackWithItsState()
		{
			ContextBoundCounter copy = (ContextBoundCounter)UnRemoter.BinaryDeserialize(UnRemoter.BinarySerialize(new ContextBoundCounter { Count = 7 }));

			Assert.Equal(7, copy.Count);
		}
	}
}
