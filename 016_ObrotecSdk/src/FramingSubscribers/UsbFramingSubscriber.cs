/*
 * Merges two framing subscriptions from a USB camera client into one asynchronous stream of
 * normalized bounding boxes. GetFramings starts one background task per source. One source gives
 * single framings and the other gives gallery-view framing sets. Both tasks write into a shared
 * bounded channel, which the caller reads from. Each raw framing passes through a private
 * ToContract overload that converts pixel coordinates into 0–1 fractions of a 640×480 preview
 * image. Dispose cancels a token source that every GetFramings call links to, so disposing stops
 * all active streams.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Obrotec.Device.Client.Usb;
using Obrotec.Device.Client.Usb.Models;
using Obrotec.Sdk.Models;

namespace Obrotec.Sdk.FramingSubscribers;

    internal sealed class UsbFramingSubscriber : IFramingSubscriber
    {
        /// <summary>
        /// Preview frame size used to turn pixel coordinates into fractions of the frame.
        /// </summary>
        const int previewImageWidth = 640;
        const int previewImageHeight = 480;

        private readonly ICameraUsbClient _client;
        private bool _disposed;
        public FramingSubscriberOptions Options { get; }

        /// <summary>
        /// Cancelled by Dispose; linked into every enumeration so disposal stops both producer
        /// tasks and the reader.
        /// </summary>
        private readonly CancellationTokenSource _cts = new();

        public UsbFramingSubscriber(ICameraUsbClient client, FramingSubscriberOptions options)
        {
            _client = client;
            Options = options;
        }

        /// <summary>
        /// Subscribes to both the Autozoom/Dynamic framings and the Gallery View/Plaza framings and merges them into one stream
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        public async IAsyncEnumerable<Framings> GetFramings([EnumeratorCancellation] CancellationToken ct = default)
        {
            // The linked token ends when either the caller's token or the subscriber's own token
            // is cancelled.
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token, ct);
            var linkedCt = linkedCts.Token;

            // Capacity 6 with DropOldest means a slow reader loses the oldest framings, while the
            // producers never wait for room.
            var channel = Channel.CreateBounded<Framings>(new BoundedChannelOptions(6)
            {
                FullMode = BoundedChannelFullMode.DropOldest
            });

            // Any exception from this source, including cancellation, completes the channel with
            // that exception. Only the first TryComplete takes effect, so the reader sees
            // whichever source ended first.
            var geniusTask = Task.Run(async () => {
                    try
                    {
                        await foreach (var frame in GetGeniusFramings(linkedCt).ConfigureAwait(false))
                        {
                            await channel.Writer.WriteAsync(frame, linkedCt).ConfigureAwait(false);
                        }
                    }
                    catch (Exception ex)
                    {
                        channel.Writer.TryComplete(ex);
                    }
                }, linkedCt);

            var galleryTask = Task.Run(async () => {
                    try
                    {
                        await foreach (var frame in GetGalleryViewFramings(linkedCt).ConfigureAwait(false))
                        {
                            await channel.Writer.WriteAsync(frame, linkedCt).ConfigureAwait(false);
                        }
                    }
                    catch (Exception ex)
                    {
                        channel.Writer.TryComplete(ex);
                    }
                }, linkedCt);

            // Completes the channel normally once both producers have finished, so ReadAllAsync
            // can end. This task is not awaited; if a producer already faulted the channel, this
            // TryComplete has no effect.
            _ = Task.WhenAll(geniusTask, galleryTask)
                .ContinueWith(_ => channel.Writer.TryComplete(), TaskScheduler.Default);

            try
            {
                await foreach (var frame in channel.Reader.ReadAllAsync(linkedCt).ConfigureAwait(false))
                {
                    yield return frame;
                }
            }
            finally
            {
                // Runs when the consumer stops early, breaks out, or gets an error, and cancels
                // the producers so they do not keep writing into an abandoned channel.
                linkedCts.Cancel();
            }
        }

        private async IAsyncEnumerable<Framings> GetGeniusFramings([EnumeratorCancellation] CancellationToken ct = default)
        {
            var hLinkMessage = HLinkMessage.AutozoomFraming;
            // DistinctUntilChanged drops only back-to-back framings that the comparer judges equal.
            await foreach (var frame in _client
                               .GetSubscriptionStream<Framing>(hLinkMessage.Name, ct: ct)
                               .DistinctUntilChanged(new FramingComparer())
                               .WithCancellation(ct)
                               .ConfigureAwait(false))
            {
                // Each single framing becomes a Framings holding exactly one box.
                yield return ToContract(frame);
            }
        }

        private async IAsyncEnumerable<Framings> GetGalleryViewFramings([EnumeratorCancellation] CancellationToken ct)
        {
            var hLinkMessage = HLinkMessage.AutozoomPlazaFraming;
            await foreach (var frame in _client
                                .GetSubscriptionStream<GalleryViewFramings>(hLinkMessage.Name, ct: ct)
                                .DistinctUntilChanged(new GalleryViewFramingComparer())
                                .WithCancellation(ct)
                                .ConfigureAwait(false))
            {
                yield return ToContract(frame);
            }
        }

        private static Framings ToContract(Framing framing)
        {
            var bbox = new[]
            {
                new FramingBbox
                {
                    // Each value is divided by the matching preview size and then clamped. For
                    // example, X = 320 gives 0.5, and X = 800 gives 1.25, which is clamped to 1.
                    X = Math.Clamp(framing.Bbox.X / (double)previewImageWidth, 0d, 1d),
                    Y = Math.Clamp(framing.Bbox.Y / (double)previewImageHeight, 0d, 1d),
                    Width = Math.Clamp(framing.Bbox.Width / (double)previewImageWidth, 0d, 1d),
                    Height = Math.Clamp(framing.Bbox.Height / (double)previewImageHeight, 0d, 1d)
                }
            };
            // The device timestamp is read as an OLE Automation date.
            return new Framings(bbox ,DateTime.FromOADate(framing.TimeStamp));
        }

        private static Framings ToContract(GalleryViewFramings framing)
        {
            // Produces one normalized box per incoming box, in the same order; an empty input
            // gives an empty array.
            var bboxes = framing.Bboxes.Select(bbox => new FramingBbox
                {
                    X = Math.Clamp(bbox.X / (double)previewImageWidth, 0d, 1d),
                    Y = Math.Clamp(bbox.Y / (double)previewImageHeight, 0d, 1d),
                    Width = Math.Clamp(bbox.Width / (double)previewImageWidth, 0d, 1d),
                    Height = Math.Clamp(bbox.Height / (double)previewImageHeight, 0d, 1d)
                })
                .ToArray();
            // This timestamp is the local time at conversion, not a value taken from the device
            // message.
            return new Framings(bboxes, DateTime.Now);
        }

        public void Dispose()
        {
            // Repeated calls return here, so the token source is cancelled and disposed only once.
            if (_disposed)
                return;
            _disposed = true;
            _cts.Cancel();
            _cts.Dispose();
        }
    }
