/*
 * Tests the remote control link between Rave and a game over TCP on the loopback address. The test
 * connects as the game and sends a VIEW_OBJECT line that names the type and the object by hash
 * key. It checks that the view event gives the loaded object and runs on the test's thread, which
 * UiThreadContext makes Rave's UI thread. It then calls Rave's command methods, reads the lines
 * the game receives in order, and checks that Shutdown ends the stream. Shutdown in finally stops
 * the listener even when an assertion fails.
 */
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using rage.ToolLib;
using Rave.RemoteControl;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Xunit;

namespace Tests.Rave
{
    [Collection("Rave")]
    public class RemoteControlTests
    {
        private static uint Key(string value)
        {
            // The key of the name's hash, which the protocol uses instead of the name.
            return new Hash { Value = value }.Key;
        }

        [Fact]
        public void TheGameGetsRavesCommandsAndItsViewRequestRaisesTheLoadedObjectOnRavesThread()
        {
            var remoteControl = new RemoteControl();
            try
            {
                using (var ui = new UiThreadContext())
                using (var sample = new RaveSample())
                {
                    sample.Load();
                    remoteControl.Start();
                    IObjectInstance viewed = null;
                    int viewThread = 0;
                    remoteControl.OnViewObject += objectInstance =>
                        {
                            viewed = objectInstance;
                            viewThread = Thread.CurrentThread.ManagedThreadId;
                        };

                    using (var game = new TcpClient("127.0.0.1", RemoteControl.Port) { ReceiveTimeout = 10000 })
                    {
                        var reader = new StreamReader(game.GetStream());
                        // Lines end in a bare newline, and AutoFlush sends each command at once
                        // instead of leaving it in the writer's buffer.
                        var writer = new StreamWriter(game.GetStream()) { NewLine = "\n", AutoFlush = true };
                        writer.WriteLine("VIEW_OBJECT " + Key("SOUNDS") + " " + Key("DOOR_SOUNDS"));
                        // The event is posted to this thread's context; RunUntil runs the posted
                        // work here and fails after half a minute if nothing is viewed.
                        ui.RunUntil(() => null != viewed);
                        Assert.Equal("DOOR_SOUNDS", viewed.Name);
                        Assert.Equal("SoundSet", viewed.TypeName);
                        Assert.Equal(Thread.CurrentThread.ManagedThreadId, viewThread);

                        remoteControl.ViewObject(Key("SOUNDS"), Key("GLASS_HARD"));
                        remoteControl.PlaySound("GLASS_HARD");
                        remoteControl.StopSound();
                        remoteControl.StartAuditioningObject(1, 2);
                        remoteControl.StopAuditioningObject(1, 2);
                        // Each command arrives as one line, in the order sent; each ReadLine waits
                        // at most the 10 second receive timeout.
                        Assert.Equal(new[]
                                         {
                                             "VIEW_OBJECT " + Key("SOUNDS") + " " + Key("GLASS_HARD"), "PLAY_SOUND GLASS_HARD", "STOP_SOUND",
                                             "START_AUDITION 1 2", "STOP_AUDITION 1 2"
                                         },
                                     Enumerable.Range(0, 5).Select(i => reader.ReadLine()));

                        remoteControl.Shutdown();
                        // After Shutdown the connection is closed, so the game reads the end of
                        // the stream.
                        Assert.Null(reader.ReadLine());
                    }
                }
            }
            finally
            {
                // Runs even after the test's own Shutdown, so a failed assertion does not leave
                // the listener running.
                remoteControl.Shutdown();
            }
        }
    }
}
