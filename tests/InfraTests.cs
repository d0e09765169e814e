using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using galverex.CollectionExtensions;
using galverex.Collections;
using galverex.CommandLine;
using galverex.Commands;
using galverex.DataBinding;
using galverex.Events;
using galverex.Exceptions;
using galverex.ObjectExtensions;
using galverex.Repeater;
using galverex.Threading;
using galverex.Threading.Tasks;
using galverex.TypeExtensions;
using Xunit;

namespace ProofsAndAlgorithms.Tests
{
    public class InfraTests
    {
        // Every pushed item runs, with its own arguments, on the worker threads.
        [Fact]
        public void AsyncActionBuffer_RunsAllPushedItemsWithTheirArguments()
        {
            var seen = new ConcurrentBag<string>();
            using (var done = new CountdownEvent(20))
            {
                var buffer = new AsyncActionBuffer<int, string>((n, s) => { seen.Add(s + n); done.Signal(); }, 3);
                for (int i = 0; i < 20; i++) buffer.Push(i, "item");
                Assert.True(done.Wait(5000));
                buffer.Kill();
            }
            Assert.Equal(Enumerable.Range(0, 20).Select(i => "item" + i).OrderBy(x => x), seen.OrderBy(x => x));
        }

        // Each reader sees only entries newer than its own cursor; old ones are evicted.
        [Fact]
        public void CircularTimeBuffer_ReaderReturnsOnlyNewEntries()
        {
            var buffer = new CircularTimeBuffer<int, string>(3);
            var reader = buffer.CreateReader();
            buffer.Push(1, "a");
            buffer.Push(2, "b");
            Assert.Equal(new[] { "a", "b" }, reader.ReadNewData().ToArray());
            buffer.Push(3, "c");
            buffer.Push(4, "d");
            Assert.Equal(new[] { "c", "d" }, reader.ReadNewData().ToArray());
            Assert.Equal(new[] { "b", "c", "d" }, buffer.CreateReader().ReadNewData().ToArray());
        }

        // The delete notification names the removed item and its index, once.
        [Fact]
        public void AdvancedBindingList_DeleteEventCarriesTheItem()
        {
            var list = new AdvancedBindingList<string> { "x", "y", "z" };
            var events = new List<ListChangedEventArgs>();
            list.ListChanged += (s, e) => events.Add(e);
            list.RemoveAt(1);
            var e1 = Assert.IsType<ListChangedEventArgsWithRemovedItem<string>>(Assert.Single(events));
            Assert.Equal(ListChangedType.ItemDeleted, e1.ListChangedType);
            Assert.Equal(1, e1.NewIndex);
            Assert.Equal("y", e1.RemovedItem);
        }

        // A read-only wrapper follows its observable source and refuses edits; a writable one
        // reports removes and writes into its source, also after a Replace.
        [Fact]
        public void BindingListWrapper_ReadonlyWrapperFollowsSource()
        {
            var source = new ObservableCollection<string> { "a" };
            var ro = new ReadOnlyObservableCollection<string>(source);
            var bl = ro.AsBindingList<ReadOnlyObservableCollection<string>, string>();
            var events = new List<ListChangedEventArgs>();
            bl.ListChanged += (s, e) => events.Add(e);
            source.Add("b");
            Assert.Equal(2, bl.Count);
            Assert.Equal(ListChangedType.ItemAdded, Assert.Single(events).ListChangedType);
            source.Add("b");
            Assert.Equal(3, bl.Count);
            source.Remove("b");
            Assert.Equal(new[] { "a", "b" }, new[] { bl[0], bl[1] });
            Assert.Equal(2, bl.Count);
            Assert.True(bl.IsReadOnly);
            Assert.ThrowsAny<Exception>(() => bl.Add("c"));

            var rw = source.AsBindingList<ObservableCollection<string>, string>();
            var rwEvents = new List<ListChangedType>();
            rw.ListChanged += (s, e) => rwEvents.Add(e.ListChangedType);
            source.Remove("a"); source[0] = "x"; rw[0] = "y";
            Assert.Equal(new[] { ListChangedType.ItemDeleted, ListChangedType.Reset, ListChangedType.Reset }, rwEvents.ToArray());
            Assert.Equal("y", source[0]);

            // A disposed wrapper no longer reports item changes.
            var model = new Model();
            var models = new ObservableCollection<Model> { model }.AsBindingList<ObservableCollection<Model>, Model>();
            var changes = 0;
            models.ListChanged += (s, e) => changes++;
            ((IDisposable)models).Dispose();
            model.A = 5;
            Assert.Equal(0, changes);
        }

        // A read-only wrapper over an observable source that is not an IList.
        [Fact]
        public void BindingListWrapper_NonListSourceIsReadOnly()
        {
            var bl = new ObservableSet { "a" }.AsBindingList<ObservableSet, string>();
            Assert.True(bl.IsReadOnly);
            Assert.False(bl.AllowNew);
        }

        private sealed class ObservableSet : HashSet<string>, INotifyCollectionChanged
        {
            public event NotifyCollectionChangedEventHandler CollectionChanged { add { } remove { } }
        }

        private sealed class Ping : ICommand
        {
            public int Id;
        }

        private sealed class PingHandler : ICommandHandler<Ping>
        {
            public readonly ICommandQueue Queue;
            public readonly List<int> Handled = new List<int>();
            public PingHandler(ICommandQueue queue) { Queue = queue; }
            public Task<bool> CanHandleCommandAsync(Ping command, CancellationToken cancellationToken = default) => Task.FromResult(true);
            public Task HandleCommandAsync(Ping command, CancellationToken cancellationToken = default)
            {
                Handled.Add(command.Id);
                // A handler may push a follow-up command.
                if (command.Id == 1) Queue.Push(new Ping { Id = 2 });
                return Task.CompletedTask;
            }
        }

        // Pushed commands reach their handler, including one pushed by a handler.
        [Fact]
        public async Task CommandQueue_PushedCommandReachesHandler()
        {
            var queue = new InMemoryCommandQueue();
            var handler = new PingHandler(queue);
            queue.Push(new Ping { Id = 1 });
            using (var cts = new CancellationTokenSource(5000))
            {
                await foreach (var command in queue.ReceiveAsync(cts.Token))
                {
                    if (command is Ping ping && await handler.CanHandleCommandAsync(ping))
                        await handler.HandleCommandAsync(ping);
                    if (handler.Handled.Count == 2) break;
                }
            }
            Assert.Equal(new[] { 1, 2 }, handler.Handled);
        }

        // An option with a value, a flag, and a missing required option; a dependency counts
        // only for an option that was given.
        [Fact]
        public void ParameterSet_ParsesOptionAndFlag_AndRejectsMissingRequired()
        {
            var count = new Option<int>("count", new[] { "n" });
            var verbose = new Flag("verbose", new[] { "v" });
            var output = new Option<string>("output", new[] { "o" });
            var log = new Option<string>("log", "none", new[] { "l" });
            log.Dependencies.Add(verbose);
            var set = new ParameterSet { count, verbose, output, log };

            set.Parse(new[] { "-n", "5", "/v" });
            Assert.Equal(5, count.Value);
            Assert.Equal(true, verbose.Value);
            var ex = Assert.Throws<ArgumentException>(() => set.Validate());
            Assert.Contains("output", ex.Message);

            set.Parse(new[] { "-o", "file.txt", "-n", "1" });
            set.Validate();
            Assert.Equal("file.txt", output.Value);
            Assert.Equal(false, verbose.Value);
            set.Parse(new[] { "-o", "file.txt", "-l", "x" });
            Assert.Throws<ArgumentException>(() => set.Validate());

            // An unknown option taken once stays a named, optional one for the next parse.
            var input = new Option<string>("input");
            var open = new ParameterSet { input };
            open.Parse(new[] { "a.txt", "-extra", "1" });
            open.Parse(new[] { "b.txt" });
            open.Validate();
            Assert.Equal("b.txt", input.Value);
        }

        private sealed class Model : NotifyPropertyChanged
        {
            private int _a;
            private string _b;
            public int A { get => _a; set => ChangeProperty(ref _a, value); }
            public string B { get => _b; set => ChangeProperty(ref _b, value); }
        }

        // A change is raised with old and new value; a batch is raised at EndUpdate.
        [Fact]
        public void NotifyPropertyChanged_RaisesOldAndNew_AndBatches()
        {
            var m = new Model { A = 1 };
            var events = new List<PropertyChangedEventArgs>();
            m.PropertyChanged += (s, e) => events.Add(e);

            m.A = 2;
            m.A = 2;
            var single = Assert.IsType<PropValueChangedEventArgs>(Assert.Single(events));
            Assert.Equal(("A", (object)1, (object)2), (single.PropertyName, single.OldValue, single.NewValue));

            events.Clear();
            m.BeginUpdate();
            m.A = 3;
            m.B = "x";
            Assert.Empty(events);
            m.EndUpdate(NotifyPropertyChanged.NotifyEventRaiseMode.Merged);
            var merged = Assert.IsType<MultiplePropertyChangedEventArgs>(Assert.Single(events));
            Assert.Equal(new[] { "A", "B" }, merged.PropertyNames);
        }

        public class Source
        {
            public event EventHandler<ValueChangedEventArgs<int>> Changed;
            public void Raise(int v) => Changed?.Invoke(this, new ValueChangedEventArgs<int>(v));
            public int HandlerCount => Changed?.GetInvocationList().Length ?? 0;
        }

        private sealed class Listener
        {
            public readonly List<int> Values = new List<int>();
        }

        // A weak subscription forwards events, and stops after Deregister.
        [Fact]
        public void WeakEventHandler_ForwardsUntilDeregistered()
        {
            var source = new Source();
            var listener = new Listener();
            var handle = WeakEventHandler<ValueChangedEventArgs<int>>.Register(source,
                (s, h) => s.Changed += h, (s, h) => s.Changed -= h, listener,
                (l, sender, e) => l.Values.Add(e.NewValue));

            source.Raise(7);
            handle.Deregister();
            source.Raise(8);

            Assert.Equal(new[] { 7 }, listener.Values);
            Assert.Equal(0, source.HandlerCount);
        }

        // EventWaiter returns the args of the awaited event.
        [Fact]
        public void EventWaiter_ReturnsTheEventArgs()
        {
            var source = new Source();
            using (var waiter = new EventWaiter<ValueChangedEventArgs<int>>(source, nameof(Source.Changed)))
            {
                Task.Run(() => source.Raise(42));
                Assert.Equal(42, waiter.Join(5000).NewValue);
            }
        }

        // WithTimeout passes a result through and faults a task that runs too long.
        [Fact]
        public async Task WithTimeout_PassesResultOrTimesOut()
        {
            Assert.Equal(3, await Task.FromResult(3).WithTimeout(TimeSpan.FromSeconds(5)));
            var never = new TaskCompletionSource<int>().Task;
            await Assert.ThrowsAsync<TimeoutException>(() => never.WithTimeout(TimeSpan.FromMilliseconds(50)));
        }

        // Throttling paces calls to the target frequency.
        [Fact]
        public async Task Throttling_PacesCalls()
        {
            var throttling = new Throttling(20, 5);
            var sw = System.Diagnostics.Stopwatch.StartNew();
            for (int i = 0; i < 5; i++) await throttling.ThrottleAsync();
            Assert.InRange(sw.ElapsedMilliseconds, 150, 2000);
        }

        // A live but uncancelled token must not cancel the shared task; cancelling it does.
        // AsyncAction hands the caller's token to an action that takes one.
        [Fact]
        public async Task ReEnterableAsyncAction_CancelsOnlyWhenTokenIsCancelled()
        {
            int runs = 0;
            var action = new ReEnterableAsyncAction(() => Interlocked.Increment(ref runs), null, 20);
            using (var cts = new CancellationTokenSource())
            {
                var t1 = action.InvokeAsync(cts.Token);
                var t2 = action.InvokeAsync();
                await Task.WhenAll(t1, t2);
                Assert.Equal(1, runs);
                var seen = default(CancellationToken);
                await new AsyncAction(ct => { seen = ct; }, null, 0).InvokeAsync(cts.Token);
                Assert.Equal(cts.Token, seen);

                var t3 = action.InvokeAsync(cts.Token);
                cts.Cancel();
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => t3);
            }

            // A call while a run is under way gets the next run's task, not the running one's.
            using (var started = new ManualResetEventSlim())
            using (var release = new ManualResetEventSlim())
            {
                int calls = 0;
                var slow = new ReEnterableAsyncAction(() => { if (Interlocked.Increment(ref calls) == 1) { started.Set(); release.Wait(5000); } }, null, 0);
                var first = slow.InvokeAsync();
                Assert.True(started.Wait(5000));
                await slow.InvokeAsync().WithTimeout(TimeSpan.FromSeconds(5));
                Assert.False(first.IsCompleted);
                release.Set();
                await first;
            }
        }

        private class Base
        {
            [Description("b")] private int _hidden = 1;
            [Description("p")] public int Shown = 2;
        }

            private sealed class Hiding : Base
        {
            private int _hidden;
            public Hiding(int hidden) { _hidden = hidden; }
            public int Own => _hidden;
        }

        private sealed class Derived : Base
        {
            public int Extra { get; set; } = 3;
            public static int Counter = 4;
            public static int Total { get; set; }
        }

        // Members are found across the hierarchy and state is copied between objects.
        [Fact]
        public void ObjectExtensions_ReflectAndCopyState()
        {
            var source = new Derived { Shown = 20, Extra = 30 };
            var target = new Derived();
            target.CopyStateFrom(source);
            Assert.Equal((20, 30), (target.Shown, target.Extra));
            // A private field hidden in a derived class is copied from its own class only.
            var hiding = new Hiding(5);
            hiding.CopyStateFrom(new Hiding(7), includePrivateMembers: true);
            Assert.Equal((7, 1), (hiding.Own, (int)typeof(Base).GetField("_hidden", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(hiding)));

            var names = source.GetDataMembers(includePrivateMembers: true).Select(m => m.Name).ToList();
            Assert.Contains("_hidden", names);
            Assert.Contains("Extra", names);
            Assert.Equal("List<int>", typeof(List<int>).GetPrettyName());
            Assert.True(typeof(List<int>).IsAssignableTo(typeof(IEnumerable<>)));
        }

        // IncludePrivateFields=false leaves private fields out.
        [Fact]
        public void GetFields_HonoursIncludePrivate()
        {
            Assert.Equal(new[] { "_hidden", "Shown" }, typeof(Derived).GetFields<DescriptionAttribute>().Select(x => x.item.Name).OrderBy(x => x));
            Assert.Equal(new[] { "Shown" }, typeof(Derived).GetFields<DescriptionAttribute>(true, false).Select(x => x.item.Name));
        }

        // Field<T>/Property<T> read and write; an instance given for a static member is an ArgumentException on 'instance'.
        [Fact]
        public void FieldAndProperty_AccessAndArgumentErrors()
        {
            var d = new Derived();
            var field = new Field<int>(d, typeof(Base).GetField(nameof(Base.Shown)));
            field.Value = 9;
            Assert.Equal(9, d.Shown);
            var prop = new Property<int>(d, typeof(Derived).GetProperty(nameof(Derived.Extra)));
            Assert.Equal(3, prop.Value);

            var f = Assert.Throws<ArgumentException>(() => new Field<int>(d, typeof(Derived).GetField(nameof(Derived.Counter))));
            Assert.Equal("instance", f.ParamName);
            var p = Assert.Throws<ArgumentException>(() => new Property<int>(d, typeof(Derived).GetProperty(nameof(Derived.Total))));
            Assert.Equal("instance", p.ParamName);
        }

        public sealed class Hello : IEvent
        {
            public string Text;
        }

        // A subscribed handler receives the published event, also after a higher-priority
        // handler threw; after unsubscribing it does not.
        [Fact]
        public async Task EventHub_SubscribeAndPublish()
        {
            var received = new ConcurrentQueue<string>();
            Action<Hello> handler = e => received.Enqueue(e.Text);
            Action<Hello> failing = e => throw new InvalidOperationException("handler fails");
            Assert.True(EventHub.Instance.Subscribe(failing, priority: EventHandlerPriority.High));
            Assert.True(EventHub.Instance.Subscribe(handler));
            await EventHub.Instance.PublishAsync(new Hello { Text = "hi" });
            Assert.True(EventHub.Instance.Unsubscribe(handler) && EventHub.Instance.Unsubscribe(failing));
            await EventHub.Instance.PublishAsync(new Hello { Text = "gone" });
            Assert.Equal(new[] { "hi" }, received.ToArray());

            // A lambda over its own captured values still receives after a collection.
            var kept = new ConcurrentQueue<string>();
            var listener = new Thread(() => Listen(kept));
            listener.Start();
            listener.Join();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            await EventHub.Instance.PublishAsync(new Hello { Text = "kept" });
            Assert.Contains("kept", kept);

            // Publishing while another thread subscribes and unsubscribes does not fault.
            var many = Enumerable.Range(0, 500).Select(i => (Action<Hello>)(e => GC.KeepAlive(i))).ToArray();
            foreach (var h in many) EventHub.Instance.Subscribe(h);
            using (var stop = new CancellationTokenSource())
            {
                var churn = Task.Run(() => { while (!stop.IsCancellationRequested) { EventHub.Instance.Subscribe(handler); EventHub.Instance.Unsubscribe(handler); } });
                for (var n = 0; n < 50; n++) await EventHub.Instance.PublishAsync(new Hello { Text = "churn" });
                stop.Cancel();
                await churn;
            }
            foreach (var h in many) EventHub.Instance.Unsubscribe(h);
        }

        private static void Listen(ConcurrentQueue<string> queue) => EventHub.Instance.Subscribe<Hello>(e => queue.Enqueue(e.Text));

        // A SafeThread returns its result, refuses a second start, and a failing one reports
        // its exception.
        [Fact]
        public void SafeThread_ResultAndFailure()
        {
            var ok = new SafeThread<int>(() => 6 * 7, "ok");
            ok.Start();
            ok.Join();
            Assert.Equal(42, ok.Result);
            Assert.Throws<ThreadStateException>(() => ok.Start());

            var bad = new SafeThread(() => throw new InvalidOperationException("boom"), "bad");
            bad.Start();
            bad.Join();
            Assert.True(bad.Failed);
            Assert.Equal("boom", bad.Exception.Message);
        }

        // The timer calls its handler repeatedly until stopped, or until a handler stops it.
        [Fact]
        public void CooperativeTimer_TicksUntilStopped()
        {
            using (var ticks = new CountdownEvent(3))
            {
                var timer = new CooperativeTimer((s, e) => { if (ticks.CurrentCount > 0) ticks.Signal(); }, 10);
                timer.Start();
                Assert.True(ticks.Wait(5000));
                timer.Stop();
                Assert.False(timer.Running);
            }
            var once = new CooperativeTimer((s, e) => e.StopTimer = true, 10);
            once.Start();
            Assert.True(SpinWait.SpinUntil(() => !once.Running, 5000));
        }

        // A call that fails twice then succeeds returns its result; one that always fails
        // reports every failure.
        [Fact]
        public void Repeater_RetriesThenSucceeds_AndReportsAllFailures()
        {
            int calls = 0;
            var repeater = new FunctionRepeater<int>(() => ++calls < 3 ? throw new InvalidOperationException("try " + calls) : 5, 3, 0);
            Assert.Equal(5, repeater.Execute());
            Assert.Equal(3, calls);

            int n = 0;
            var failing = new ActionRepeater(() => throw new InvalidOperationException("fail " + ++n), 3, 0, ExceptionBehavior.ThrowMultipleException);
            var ex = Assert.Throws<MultipleException>(() => failing.Execute());
            Assert.Equal(new[] { "fail 1", "fail 2", "fail 3" }, ex.InnerException.Select(e => e.Message));
        }

        // An ExceptionWrapper chain becomes an exception chain and a readable text.
        [Fact]
        public void ExceptionWrapper_ChainToExceptionAndText()
        {
            var wrapper = new ExceptionWrapper("outer", new ExceptionWrapper("inner"));
            var ex = wrapper.ToException();
            Assert.Equal(("outer", "inner"), (ex.Message, ex.InnerException.Message));
            Assert.Contains("-> Inner exception: inner", wrapper.ToString());
        }

        // Char and bool arrays keep their values when made jagged; arrays holding nulls compare.
        [Fact]
        public void ConvertToJaggedArray_KeepsCharAndBool()
        {
            Assert.True(new string[] { null, "a" }.EqualsContain(new string[] { null, "a" }));
            Assert.False(new string[] { null, "a" }.EqualsContain(new[] { "b", "a" }));
            var chars = new[,] { { 'a', 'b' }, { 'c', 'd' } }.ConvertToJaggedArray();
            Assert.Equal(new[] { 'c', 'd' }, chars[1]);
            var dst = new[] { new bool[2], new bool[2] };
            new[,] { { true, false }, { false, true } }.FillJaggedArray(dst);
            Assert.Equal(new[] { false, true }, dst[1]);
        }

        // Except(predicate) keeps duplicates that do not match.
        [Fact]
        public void Except_Predicate_KeepsDuplicates()
        {
            Assert.Equal(new[] { 1, 1, 3 }, new[] { 1, 1, 2, 3 }.Except(x => x == 2).ToArray());
        }

        // An unset variable can be appended to and queried.
        [Fact]
        public void Env_UnsetVariable_AppendAndContains()
        {
            var name = "INFRA_TEST_" + Guid.NewGuid().ToString("N");
            var v = new galverex.Env.EnvironmentVariable(name, ";");
            try
            {
                Assert.False(v.Contains("a"));
                v.Append("a");
                v.Append("b");
                Assert.True(v.Contains("B"));
                Assert.Equal(new[] { "a", "b" }, v.Value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            }
            finally
            {
                Environment.SetEnvironmentVariable(name, null);
            }
        }
    }
}
