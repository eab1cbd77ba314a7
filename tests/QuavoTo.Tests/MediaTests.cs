/*
 * Tests for the game's media loaders and canvas runtime: textures, sounds, canvas nodes and
 * animations, DragonBones lip sync, a PMX model, screen fitting, touch particles and the editor's
 * JSON message channel. Most tests build their input files in memory, either as text with ' for "
 * or as little-endian byte layouts assembled by Le. Serve writes these files to a cache folder and
 * points the resource provider at it, so each loader reads them as it would any asset. Serve may
 * be called again mid-test to overwrite a file, which is how reloads and late-appearing files are
 * checked. Several checks rely on Unity's destroyed-object equality: a cached object the test
 * destroyed compares false, while a freshly read one compares true.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;
using static System.Reflection.BindingFlags;
using Object = UnityEngine.Object;

namespace QuavoTo.Tests
{
    public class MediaTests
    {
        /// <summary>
        /// Lets JSON and XML be written inside C# strings with single quotes: each ' becomes ", so
        /// 'a' turns into "a". It is applied to every string file Serve writes and to every editor
        /// message Say sends.
        /// </summary>
        static string Q(string text) => text.Replace('\'', '"');

        // the test's own files, served as the editor serves them (EditorResProvider over a folder); ' stands for "
        static void Serve(params (string, object)[] files)
        {
            // A FileIOManager is created only when no instance exists, so later calls to Serve
            // within the same game reuse it.
            if (!FileIOManager.Instance) new GameObject("FileIOManager").AddComponent<FileIOManager>();
            // The trailing slash lets dir + n below form each file's path, and the same string
            // becomes the provider's URL prefix.
            var dir = Directory.CreateDirectory(Path.Combine(Host.CachePath, "media")).FullName + "/";
            // byte[] content is written as is; anything else is cast to string, has ' turned to "
            // and is saved as UTF-8. Files from an earlier Serve stay in the folder unless a later
            // one overwrites them by name.
            foreach (var (n, c) in files) File.WriteAllBytes(dir + n, c as byte[] ?? Encoding.UTF8.GetBytes(Q((string)c)));
            EditorResProvider.m_urlPrefix = dir;
            // A new EditorResProvider replaces whatever provider was set, so all later loads read
            // from this folder.
            ResourcesProvider.provider = new EditorResProvider();
        }

        // little-endian bytes: strings as ASCII, numbers by their type, byte arrays as they are
        static byte[] Le(params object[] parts)
        {
            var m = new MemoryStream();
            var w = new BinaryWriter(m);
            // BinaryWriter writes little-endian, and strings go through the byte[] overload, so no
            // length prefix is added. dynamic picks the overload by runtime type: (short)16 gives
            // 2 bytes, 8000 gives 4, (byte)0 gives 1, and a nested Le result is copied raw.
            foreach (var p in parts) if (p is string s) w.Write(Encoding.ASCII.GetBytes(s)); else w.Write((dynamic)p);
            return m.ToArray();
        }

        /// <summary>
        /// Builds an 18-byte TGA header: ID length, colour-map type 0, image type, nine zeros for
        /// the colour-map spec and origin, 16-bit width and height, bits per pixel and a zero
        /// descriptor. The ID bytes and pixel data in rest follow it, so with id = 2 and rest
        /// 7,7,30,20,10 the loader must skip 7,7 and read 30,20,10 as BGR.
        /// </summary>
        static byte[] Tga(byte id, byte type, byte bpp, int w, int h, params byte[] rest) => Le(new byte[] { id, 0, type, 0, 0, 0, 0, 0, 0, 0, 0, 0 }, (short)w, (short)h, bpp, (byte)0, rest);
        /// <summary>
        /// The twelve-byte identifier that opens a KTX 1 file; Ktx writes it before the header
        /// fields.
        /// </summary>
        static readonly byte[] KtxId = { 0xAB, 0x4B, 0x54, 0x58, 0x20, 0x31, 0x31, 0xBB, 0x0D, 0x0A, 0x1A, 0x0A };
        /// <summary>
        /// A 1x1 KTX 1 file with its header fields in order: endianness, type, type size, format,
        /// internal format, base internal format, width 1, height 1, depth 0, array count 0, face
        /// count 1, mip count 1 and key-value length 0. The image size and four pixel bytes follow.
        /// The parameters let a test change the endianness field or the format, or state 8 image
        /// bytes when only 4 are present.
        /// </summary>
        static byte[] Ktx(int endian = 0x04030201, int glFormat = 0x1908, int size = 4) => Le(KtxId, endian, 0x1401, 1, glFormat, 0x8058, 0x1908, 1, 1, 0, 0, 1, 1, 0, size, new byte[] { 10, 20, 30, 40 });
        /// <summary>
        /// Writes "DDS ", a header size, zero flags, height 4, width 4, zero pitch, depth and mip
        /// count, 44 reserved bytes, a 32-byte pixel format whose flag 4 marks fourCC as set, and
        /// 40 further header bytes. One 8-byte DXT1 block then covers the 4x4 image: colour 0 is
        /// 0xF800 (pure red in RGB565), and colour 1 and all indices are 0. Every texel therefore
        /// decodes to (255,0,0,255), including texel 15, and block = 4 cuts the block short.
        /// </summary>
        static byte[] Dds(int headerSize = 124, string fourCC = "DXT1", int block = 8) => Le("DDS ", headerSize, 0, 4, 4, 0, 0, 0, new byte[44], 32, 4, fourCC, new byte[40], new byte[] { 0, 0xF8, 0, 0, 0, 0, 0, 0 }.Take(block).ToArray());
        /// <summary>
        /// A 58-byte 24-bit BMP: a 14-byte file header (size 58, pixel offset 54) and a 40-byte
        /// info header for a 1x1 image. It ends with one row holding B,G,R = 30,20,10 plus one
        /// padding byte that rounds the row to 4 bytes; read as RGB the pixel is (10,20,30).
        /// </summary>
        static byte[] Bmp => Le("BM", 58, 0, 54, 40, 1, 1, (short)1, (short)24, 0, 4, 0, 0, 0, 0, new byte[] { 30, 20, 10, 0 });
        /// <summary>
        /// Mono 16-bit PCM at 8000 Hz (byte rate 16000, block align 2) with an 8-byte data chunk,
        /// so 4 samples: 0, 16384, -16384 and 32767. Divided by 32768, the first three are 0, 0.5
        /// and -0.5.
        /// </summary>
        static byte[] Wav => Le("RIFF", 44, "WAVE", "fmt ", 16, (short)1, (short)1, 8000, 16000, (short)2, (short)16, "data", 8, (short)0, (short)16384, (short)-16384, (short)32767);

        [Fact]
        public void SharedTexturesLoadEachFormatTheFileIsIn()
        {
            using var game = new Game(start: false);
            // id.tga carries a 2-byte image ID before its pixel. rle.tga is a 2x1 32-bit RLE image
            // whose only packet, 0x81, means a run of (0x81 & 0x7F) + 1 = 2 pixels of BGRA
            // 30,20,10,255.
            Serve(("id.tga", Tga(2, 2, 24, 1, 1, 7, 7, 30, 20, 10)), ("rle.tga", Tga(0, 10, 32, 2, 1, 0x81, 30, 20, 10, 255)), ("a.ktx", Ktx()), ("a.dds", Dds()),
                  ("a.bmp", Bmp), ("a.png", Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR4nGPgEpH7DwABpAE8k4sOtwAAAABJRU5ErkJggg==")));
            var textures = new SharedTextures();
            // Px calls Load each time and reads pixel i of the decoded texture, so a repeated name
            // is served from the cache.
            Color32 Px(string n, int i = 0) => textures.Load(n).GetPixels32()[i];
            var rgb = new Color32(10, 20, 30, 255);
            // the TGA's image-ID bytes are skipped, BGR turns RGB; an RLE run fills both pixels
            Assert.Equal(new[] { rgb, rgb, rgb, new Color32(10, 20, 30, 40), new Color32(255, 0, 0, 255), rgb, rgb },
                new[] { Px("id.tga"), Px("rle.tga"), Px("rle.tga", 1), Px("a.ktx"), Px("a.dds", 15), Px("a.bmp"), Px("a.png") });
            // The DDS texture takes its 4x4 size from the header and keeps the name it was loaded
            // under.
            Assert.Equal((4, 4, "a.dds"), (textures.Load("a.dds").width, textures.Load("a.dds").height, textures.Load("a.dds").name));
            // a reload puts the file's new content in the cache
            Serve(("id.tga", Tga(0, 2, 24, 1, 1, 3, 2, 1)));
            // id.tga is already cached from the first Px call, so the new file content reaches Px
            // only through this reload.
            textures.ReloadResource("id.tga");
            Assert.Equal(new Color32(1, 2, 3, 255), Px("id.tga"));
        }

        [Fact]
        public void TheCanvasSetsTheTextureCacheLimitsAndTheCacheDropsTheLeastUsed()
        {
            using var game = new Game(start: false);
            // The canvas needs the game scene; Unity finishes a LoadScene on the next frame, which
            // the Host.Frame below provides.
            UnityEngine.SceneManagement.SceneManager.LoadScene("GameScene");
            // A 16x16 32-bit image has 16 * 16 * 4 = 1024 pixel bytes, so each texture counts as 1
            // KB against a memory limit.
            var tga = Tga(0, 2, 32, 16, 16, new byte[1024]);
            Serve(("a.tga", tga), ("b.tga", tga), ("c.tga", tga), ("m.xml", "<canvas width='9' height='9' tex_cache_memory='2KB'/>"), ("n.xml", "<canvas width='9' height='9' tex_cache_count='3'/>"));
            Host.Frame();
            Assert.True(CanvasManager.Load("m.xml"));
            // The canvas's texture cache is a private static field of CanvasManager, read by
            // reflection; the same instance is checked again after the second canvas loads.
            var fromCanvas = (SharedTextures)typeof(CanvasManager).GetField("m_textures", NonPublic | Static).GetValue(null);
            // '2KB' becomes 2048 bytes, and the count limit is -1 when only a memory limit is
            // given.
            Assert.Equal((-1, 2048), (fromCanvas.LimitCount, fromCanvas.MemLimitCount));
            Assert.True(CanvasManager.Load("n.xml"));
            // Loading n.xml changes the limits on the same cache object rather than replacing it.
            Assert.Equal(3, fromCanvas.LimitCount);

            // 1 KB textures: a count of 2 or 2 KB keeps the last two; a dropped one is read again, a kept one is not
            foreach (var cache in new[] { new SharedTextures { LimitCount = 2 }, new SharedTextures { LimitCount = -1, MemLimitCount = 2048 } })
            {
                // Each returned texture is destroyed at once. A texture still cached then comes
                // back as a destroyed object that compares false, while a dropped name is read
                // again into a live texture that compares true. The two asserts below use this to
                // tell kept textures from dropped ones.
                new[] { "a", "b", "c" }.Select(n => cache.Load(n + ".tga")).ToList().ForEach(Object.DestroyImmediate);
                // a was the least used of a, b and c, so a count of 2, or 2 KB for three 1 KB
                // textures, dropped it. Reading a again pushes out b, the least used by then,
                // which leaves c cached.
                Assert.True(cache.Load("a.tga"));
                Assert.False(cache.Load("c.tga"));
            }
            // no count limit (0, as a canvas without the attributes sets) keeps them all
            var all = new SharedTextures();
            new[] { "a", "b", "c" }.Select(n => all.Load(n + ".tga")).ToList().ForEach(Object.DestroyImmediate);
            // With no limit a stays cached, so its destroyed texture comes back.
            Assert.False(all.Load("a.tga"));
        }

        [Fact]
        public void TexturesThatAreBrokenTruncatedOrOfAnUnknownFormatGiveNull()
        {
            using var game = new Game(start: false);
            // Each file breaks one rule: an 8-bit TGA; a 2x2 24-bit TGA with 3 of its 12 pixel
            // bytes; a KTX with an unknown endianness field or format; a KTX stating 8 image bytes
            // with 4 present; a DDS header size of 100 rather than 124; an unknown fourCC; half a
            // DXT1 block; a BMP of "BM" and zeros; and text under a .png name.
            Serve(("8bit.tga", Tga(0, 2, 8, 1, 1, 5)), ("short.tga", Tga(0, 2, 24, 2, 2, 1, 2, 3)), ("endian.ktx", Ktx(endian: 0x11223344)), ("format.ktx", Ktx(glFormat: 0x1234)),
                  ("short.ktx", Ktx(size: 8)), ("header.dds", Dds(headerSize: 100)), ("fourcc.dds", Dds(fourCC: "ABCD")), ("short.dds", Dds(block: 4)),
                  ("bad.bmp", Le("BM", new byte[40])), ("junk.png", Le("not an image")));
            var textures = new SharedTextures();
            // missing.png has no file at all, so absent files and unreadable files both end in
            // null.
            foreach (var name in new[] { "8bit.tga", "short.tga", "endian.ktx", "format.ktx", "short.ktx", "header.dds", "fourcc.dds", "short.dds", "bad.bmp", "junk.png", "missing.png" })
                Assert.True(textures.Load(name) == null, name);
            // a failed load is not kept: the file, once there, loads
            Serve(("missing.png", Bmp));
            // The file is BMP content under a .png name and still loads, so the decoder follows
            // the bytes rather than the extension.
            Assert.True(textures.Load("missing.png") != null);
        }

        [Fact]
        public void SharedSoundsPickTheDecoderByMagicBytes()
        {
            using var game = new Game(start: false);
            // The AIFF is built big-endian: FORM with size 50, then a COMM chunk of 18 bytes for 1
            // channel, 2 sample frames and 16 bits, followed by the 80-bit sample rate. An SSND
            // chunk of 12 bytes follows, with offset and block size 0; its samples 0x4000 and
            // 0xC000 read as 16384 and -16384, that is 0.5 and -0.5.
            var aiff = Le("FORM", new byte[] { 0, 0, 0, 50 }, "AIFFCOMM", new byte[] { 0, 0, 0, 18, 0, 1, 0, 0, 0, 2, 0, 16, 0x40, 0x0B, 0xFA, 0, 0, 0, 0, 0, 0, 0 }, "SSND", new byte[] { 0, 0, 0, 12, 0, 0, 0, 0, 0, 0, 0, 0, 0x40, 0, 0xC0, 0 });
            // Three 417-byte blocks, each opened by the same four header bytes and otherwise zero,
            // with no RIFF, OggS or FORM tag at the start.
            var mp3 = Enumerable.Range(0, 3 * 417).Select(i => (i % 417) switch { 0 => (byte)0xFF, 1 => (byte)0xFB, 2 => (byte)0x90, 3 => (byte)0xC0, _ => (byte)0 }).ToArray();
            // Each bad file has a recognised tag but a broken body: RIFF without WAVE, OggS
            // followed only by zeros, and FORM without AIFF.
            Serve(("a.wav", Wav), ("a.aiff", aiff), ("a.mp3", mp3), ("bad.wav", Le("RIFF", 4, "JUNK")), ("bad.ogg", Le("OggS", new byte[64])), ("bad.aiff", Le("FORM", 4, "JUNK")));
            var sounds = new SharedSounds();
            // GetData fills samples * channels floats, starting at the clip's first sample.
            float[] Samples(AudioClip c) { var s = new float[c.samples * c.channels]; c.GetData(s, 0); return s; }
            var wav = sounds.Load("a.wav");
            Assert.Equal((8000, 1, 4), (wav.frequency, wav.channels, wav.samples));
            // Only the first three samples are compared; the fourth, 32767 / 32768, is just under
            // 1.
            Assert.Equal(new[] { 0f, 0.5f, -0.5f }, Samples(wav).Take(3));
            var aif = sounds.Load("a.aiff");
            Assert.Equal(8000, aif.frequency);
            Assert.Equal(new[] { 0.5f, -0.5f }, Samples(aif));
            var mp = sounds.Load("a.mp3"); // no magic: read as MP3
            Assert.Equal((44100, 1), (mp.frequency, mp.channels));
            // The exact sample count is left open beyond 1152. Every sample must be zero, since
            // the blocks are all zeros after their header bytes.
            Assert.True(mp.samples >= 1152 && Samples(mp).All(v => v == 0));
            foreach (var name in new[] { "bad.wav", "bad.ogg", "bad.aiff", "missing.wav" })
                Assert.True(sounds.Load(name) == null, name);
        }

        /// <summary>
        /// Finds the first transform of that name anywhere under the canvas, inactive ones
        /// included, so hidden sequence frames can be inspected; First throws if no such transform
        /// exists.
        /// </summary>
        static Transform Node(string name) => CanvasManager.Instance.GetComponentsInChildren<Transform>(true).First(t => t.name == name);
        static float Alpha(string name) => Node(name).GetComponent<SpriteRenderer>().color.a;

        static void GameScene(params (string, object)[] files)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("GameScene");
            // Every scene gets a blank 2x2 32-bit a.tga of 16 zero bytes; since it is appended
            // last, it replaces any a.tga the test passes.
            Serve(files.Append(("a.tga", Tga(0, 2, 32, 2, 2, new byte[16]))).ToArray());
            // One frame lets the scene load finish before CanvasManager is used.
            Host.Frame();
        }

        [Fact]
        public void CanvasNodesDrawAnimateAndSwitchAsCanvasManagerRunsThem()
        {
            using var game = new Game(start: false);
            // move.xml moves its child from y 0 to 20 and fades alpha from 0 to 1 over 500 ms,
            // while loop.xml moves x from 0 to 100 over 1000 ms and repeats. In c.xml the sequence
            // shows f1, f2 and f3 for 0.1, 0.3 and 0.1 s, and the include places the image with id
            // shadow inside the group.
            GameScene(("move.xml", "<animation><curve name='pos'><key time='0' value='0,0'/><key time='500' value='0,20'/></curve><curve name='alpha'><key time='0' value='0'/><key time='500' value='1'/></curve></animation>"),
                ("loop.xml", "<animation length='1000' loop='true'><curve name='pos'><key time='0' value='0,0'/><key time='1000' value='100,0'/></curve></animation>"),
                ("c.xml", "<canvas width='100' height='200'><layer name='character' camera='character'/><group id='mina'>" +
                "<animation path='move.xml'><image id='body' path='a.tga'/></animation>" +
                "<sequence times='0.1;0.3;0.1' loop='false'><image id='f1' path='a.tga'/><image id='f2' path='a.tga'/><image id='f3' path='a.tga'/></sequence>" +
                "<variants name='face' default='a'><image name='a' id='fa' path='a.tga'/><image name='b' id='fb' path='a.tga'/></variants><include id='shadow'/>" +
                "<cameraalpha scaleFrom='1' scaleTo='2' scaleAlphaFrom='1' scaleAlphaTo='0'><image id='ca' path='a.tga'/></cameraalpha>" +
                "<scroll speedx='100'><image id='sc' path='a.tga'/></scroll><breath heightmap='a.tga' speedR='1'><image id='br' path='a.tga'/></breath></group>" +
                "<image id='shadow' path='a.tga' w='3' h='3'/></canvas>"));
            // AddObject builds the object mina from the group with id mina; both calls must
            // succeed before there are nodes to search.
            Assert.True(CanvasManager.Load("c.xml") && CanvasManager.AddObject("mina", "mina"));
            Host.Frame();
            // Sequence frames are switched through their parent's active state, so On reads the
            // parent rather than the image.
            bool On(string n) => Node(n).parent.gameObject.activeSelf;
            // The shadow is drawn 3x3 from a 2x2 texture, giving a scale of 3 / 2 = 1.5. sc and br
            // only have to exist, which shows that the scroll and breath nodes were built.
            Assert.Equal((true, false, new Vector3(1.5f, 1.5f, 1), true), (On("f1"), On("f2"), Node("shadow").localScale, Node("sc") && Node("br")));
            Host.RunFor(0.33f); // the second frame shows from 0.1 to 0.4 s
            Assert.Equal((true, false), (On("f2"), On("f3")));

            // The face variable and the camera scale are both changed before the one-second run,
            // and both take effect during it.
            CanvasManager.SetObjectVar("mina", "face", "b");
            CanvasManager.CameraScale = 1.5f;
            Host.RunFor(1);
            // the animation ends on its last keys; the sequence stays on its last frame; the variant follows the variable; alpha the camera zoom
            Assert.Equal((20f, 1f, false, true), (Node("body").parent.localPosition.y, Node("body").GetComponent<SpriteRenderer>().sharedMaterial.color.a, On("f2"), On("f3")));
            // The old variant's image is removed, not just hidden. cameraalpha maps scale 1→2 onto
            // alpha 1→0, so camera scale 1.5, halfway along, gives alpha 0.5.
            Assert.Equal((true, 0.5f), (Node("fb") && !CanvasManager.Instance.GetComponentsInChildren<Transform>(true).Any(t => t.name == "fa"), Alpha("ca")));

            // a looped file set on the object starts again after its length
            Assert.True(CanvasManager.SetAnim("mina", "loop.xml"));
            Host.RunFor(1.5f);
            // 1.5 s into a 1000 ms loop is 500 ms in, halfway from 0 to 100, so x is near 50; the
            // range allows for frame steps.
            Assert.InRange(Node("mina").localPosition.x, 40f, 60f);

            // a timed move ends on its target position and scale
            Assert.True(CanvasManager.SetPos("mina", new Vector2(30, 40), 2, 0.5f, null));
            Host.RunFor(1);
            var end = CanvasManager.GetObjectPosScale("mina");
            // After a one-second run the move has ended, and GetObjectPosScale reports the target
            // exactly: (30,40) at scale 2.
            Assert.Equal((new Vector2(30, 40), 2f), (end.Pos, end.Scale));
        }

        [Fact]
        public void DragonBonesNodesPickSlotTagsAndLipSyncDataDrivesTheSpeakAnimations()
        {
            using var game = new Game(start: false);
            // x_tex.png holds TGA bytes. The skeleton has frame rate 10, one slot hair with two
            // displays (hair_black, then hair_red), an idle animation with playTimes 0 and three
            // speak animations. v.lip and v2.lip differ only in their second int, 1 against 2, and
            // both go on with (short)10, (short)3 and the floats 0, 1, 0.5.
            GameScene(("x_tex.json", "{'imagePath':'x_tex.png'}"), ("x_tex.png", Tga(0, 2, 32, 2, 2, new byte[16])),
                ("x_ske.json", "{'frameRate':10,'armature':[{'name':'arm','slot':[{'name':'hair'}],'skin':[{'slot':[{'name':'hair','display':[{'name':'hair_black'},{'name':'hair_red'}]}]}]," +
                "'animation':[{'name':'idle','duration':10,'playTimes':0},{'name':'speak_min'},{'name':'speak_max'},{'name':'speak_stop'}]}]}"),
                ("v.lip", Le(24, 1, (short)10, (short)3, 0f, 1f, 0.5f)), ("v2.lip", Le(24, 2, (short)10, (short)3, 0f, 1f, 0.5f)),
                ("c.xml", "<canvas width='100' height='200'><layer name='character' camera='character'/><group id='mina'>" +
                "<dragonbones id='db' path='x_ske.json' armature='arm' animation='idle'/><dragonbonestags target='db' tags='hair:red'/></group></canvas>"));
            Assert.True(CanvasManager.Load("c.xml") && CanvasManager.AddObject("mina", "mina"));
            Host.Frame();
            // The node's armature component exposes its animation states and slots.
            var db = Node("db").GetComponent<DragonBones.UnityArmatureComponent>();
            // Lists each animation state by name, with "-" after any state that is not playing.
            string States() => string.Join(",", db.animation.GetStates().Select(s => s.name + (s.isPlaying ? "" : "-")));
            // Only idle runs at first, and the tag hair:red picked display 1, the second entry,
            // hair_red.
            Assert.Equal(("idle", 1), (States(), db.armature.GetSlots()[0].displayIndex));

            // 10 volumes a second: 0, 1, 0.5; speak_max's weight is the volume, speak_min's the rest
            Assert.True(CanvasManager.SetSpeak("mina", "v.lip", 1));
            // At 0.15 s the volume lies between 1 (at 0.1 s) and 0.5 (at 0.2 s); the range 0.6–0.9
            // allows for interpolation and frame timing.
            Host.RunFor(0.15f);
            var max = db.animation.GetStates().First(s => s.name == "speak_max");
            // The two speak weights together stay at 1, to three decimal places.
            Assert.Equal(1, max.weight + db.animation.GetStates().First(s => s.name == "speak_min").weight, 3);
            Assert.InRange(max.weight, 0.6f, 0.9f);
            // 0.65 s in all is past the 0.3 s that the three volumes last.
            Host.RunFor(0.5f);
            Assert.Equal("idle,speak_stop-,speak_stop-", States()); // after the last volume speak_stop plays once

            // another version of the data is not read
            CanvasManager.SetSpeak("mina", "v2.lip", 1);
            // v2.lip's second field is 2, and no speak_max state appears for it.
            Assert.DoesNotContain("speak_max", States());

            // a negative count jumps to the animation's end and finishes at once
            int finished = 0;
            // The callback runs inside SetAnim itself, before any frame.
            CanvasManager.SetAnim("mina", "idle", -1, 0, () => finished++);
            Assert.Equal(1, finished);
        }

        [Fact]
        public void CanvasManagerRefusesBadCanvasesUnknownNodesAndMissingAnimations()
        {
            using var game = new Game(start: false);
            // zero.xml has width 0, bad.xml is cut off mid-tag, and bad.anim opens an animation it
            // never closes.
            GameScene(("zero.xml", "<canvas width='0' height='9'/>"), ("bad.xml", "<canvas width='9'"), ("bad.anim", "<animation><curve/>"),
                ("c.xml", "<canvas width='9' height='9'><layer name='l' camera='character'/><image id='bg' path='a.tga'/></canvas>"));
            // || stops at the first true, so this passes only if all three loads return false.
            Assert.False(CanvasManager.Load("zero.xml") || CanvasManager.Load("bad.xml") || CanvasManager.Load("missing.xml"));
            Assert.True(CanvasManager.Load("c.xml"));
            // AddObject needs a node id from the loaded canvas: bg exists there, nothing does not.
            Assert.False(CanvasManager.AddObject("x", "nothing"));
            Assert.True(CanvasManager.AddObject("x", "bg"));
            int finished = 0;
            // a missing or unreadable (no curves) animation or a missing object finishes at once
            Assert.True(CanvasManager.SetAnim("x", "missing.anim", 1, 0, () => finished++));
            // With no object y, SetAnim returns false yet still runs the callback, which is why
            // finished reaches 2.
            Assert.False(CanvasManager.SetAnim("y", "missing.anim", 1, 0, () => finished++));
            Assert.Equal(2, finished);
            CanvasManager.SetAnim("x", "bad.anim", 1, 0, () => finished++);
            Assert.Equal(3, finished);
        }

        // a PMX 2.0 model: a triangle on bone "arm", a texture, one material, bones root > arm and an IK bone
        // reaching for (1,0,0) with root as its unlimited link, a vertex morph "smile"
        static byte[] Pmx(string magic = "PMX ", float version = 2, byte encoding = 0)
        {
            // PMX text with encoding 0 is a 4-byte byte count followed by UTF-16LE bytes, so "m"
            // becomes 2,0,0,0 then 'm',0.
            object S(string t) => Le(Encoding.Unicode.GetByteCount(t), Encoding.Unicode.GetBytes(t));
            // A bone record holds name, English name, position (0, y, 0), parent index, layer 0,
            // flags, a tail offset of three zero floats and then any IK fields. Flag 0x20 marks
            // the IK bone, whose fields are: target 1 (arm), 4 loops, limit angle 1, one link to
            // root (0) and no angle limit.
            object Bone(string name, float y, sbyte parent, ushort flags, params object[] ik) => Le(S(name), S(""), 0f, y, 0f, parent, 0, flags, 0f, 0f, 0f, Le(ik));
            // The header gives version 2 and 8 global bytes: encoding first, no extra UVs, then
            // 1-byte indices. Three vertices follow at x = 0, 1, 2, each with normal (0,0,1), UV
            // (v/2, 0.25) and a single weight on bone 1, then one triangle 0,1,2, the texture
            // t.tga and the material skin over 3 indices. Last come the bones, a morph smile
            // moving vertex 0 by (0,1,0), and zero display frames, rigid bodies and joints.
            return Le(magic, version, (byte)8, encoding, (byte)0, (byte)1, (byte)1, (byte)1, (byte)1, (byte)1, (byte)1, S("m"), S(""), S(""), S(""),
                3, Le(Enumerable.Range(0, 3).Select(v => Le((float)v, 0f, 0f, 0f, 0f, 1f, v / 2f, 0.25f, (byte)0, (sbyte)1, 1f)).ToArray()), 3, new byte[] { 0, 1, 2 },
                1, S("t.tga"), 1, S("skin"), S(""), 1f, 1f, 1f, 1f, 0f, 0f, 0f, 0f, 0.5f, 0.5f, 0.5f, (byte)1, 0f, 0f, 0f, 0f, 1f, (sbyte)0, (sbyte)-1, (byte)0, (byte)0, (sbyte)-1, S(""), 3,
                3, Bone("root", 0, -1, 0), Bone("arm", 1, 0, 0), Bone("ik", 0, -1, 0x20, (sbyte)1, 4, 1f, 1, (sbyte)0, (byte)0),
                1, S("smile"), S(""), (byte)1, (byte)1, 1, (byte)0, 0f, 1f, 0f, 0, 0, 0);
        }

        [Fact]
        public void LoadPmxBuildsTheModelAndItsUpdateSolvesIKAndFillsTheBoneAndMorphArrays()
        {
            using var game = new Game(start: false);
            // v1.pmx states version 2.1, utf8.pmx states encoding 1, and bad.pmx has a PMD magic.
            Serve(("m.pmx", Pmx()), ("t.tga", Tga(0, 2, 24, 1, 1, 30, 20, 10)), ("v1.pmx", Pmx(version: 2.1f)), ("utf8.pmx", Pmx(encoding: 1)), ("bad.pmx", Pmx(magic: "PMD ")));
            var model = MMDLoader.LoadPmx("m.pmx");
            var mesh = model.GetComponent<MeshFilter>().mesh;
            // The model name gets an "mmd " prefix. Vertex 2's UV (1, 0.25) comes out as (1,
            // 0.75), with V flipped as 1 - 0.25.
            Assert.Equal(("mmd m", 3, 1, new Vector2(1, 0.75f)), (model.name, mesh.vertices.Length, mesh.subMeshCount, mesh.uv[2]));
            Assert.Equal(new[] { 0, 1, 2 }, mesh.GetTriangles(0));
            Assert.Equal("skin", model.GetComponent<MeshRenderer>().sharedMaterials.Single().name);
            Transform T(string n) => model.GetComponentsInChildren<Transform>(true).First(t => t.name == n);
            // arm is not a direct child of root, since one transform sits between them; arm's
            // world position is root's at the origin plus (0,1,0).
            Assert.Equal((T("root"), new Vector3(0, 1, 0)), (T("arm").parent.parent, T("arm").position));
            Assert.Equal("smile", model.Morphs.Single().name);

            Assert.True(model.SetMorph("smile", 0.5f));
            // The morph weight is set before the frame, and the IK solve and the bone and morph
            // arrays are checked after it.
            Host.Frame();
            // the IK turns root a quarter turn until arm reaches the IK bone; arm's slot in the bone array holds that turn
            Assert.True((T("arm").position - new Vector3(1, 0, 0)).magnitude < 0.01f, T("arm").position.ToString());
            // Reads a private Vector4[] field of MMDModel by reflection.
            Vector4[] Array(string field) => (Vector4[])typeof(MMDModel).GetField(field, NonPublic | Instance).GetValue(model);
            // Turning (0,1,0) onto (1,0,0) is -90° about z, the quaternion (0, 0, sin(-45°),
            // cos(-45°)) = (0, 0, -0.707, 0.707); the array has 2 entries.
            Assert.Equal((2, -0.707f, 0.707f), (Array("m_boneRot").Length, (float)Math.Round(Array("m_boneRot")[0].z, 3), (float)Math.Round(Array("m_boneRot")[0].w, 3)));
            // The morph buffer's first x holds the 0.5 passed to SetMorph.
            Assert.Equal(0.5f, Array("m_vmorphBuf")[0].x);

            // ?? moves on while each load gives null, so this holds only if all four loads fail.
            Assert.Null(MMDLoader.LoadPmx("v1.pmx") ?? MMDLoader.LoadPmx("utf8.pmx") ?? MMDLoader.LoadPmx("bad.pmx") ?? MMDLoader.LoadPmx("missing.pmx"));
        }

        [Fact]
        public void ScreenFitFitsASpriteToTheCameraAndTouchParticlesSpawnAtATap()
        {
            using var game = new Game(start: false);
            (Host.ScreenWidth, Host.ScreenHeight) = (1080, 1920); // an earlier game may have turned the screen
            // The view is 2 * 5 = 10 units high and 10 * 1080 / 1920 = 5.625 wide, so it reaches
            // 2.8125 units either side of centre and 5 above and below.
            new GameObject("Main Camera").AddComponent<Camera>().orthographicSize = 5; // 5.625 x 10 on this screen
            var prefab = new GameObject("bg");
            // A centred 2x1-pixel sprite at 1 pixel per unit measures 2 x 1 units before any fit.
            prefab.AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(2, 1), new Rect(0, 0, 2, 1), new Vector2(0.5f, 0.5f), 1);
            // NOBORDER scales by max(5.625 / 2, 10 / 1) = 10 to a 20x10 sprite, and RIGHT puts its
            // centre at 2.8125 - 10 = -7.1875. SHOWALL uses the min, 2.8125, for a 5.625x2.8125
            // sprite whose TOP centre is 5 - 1.40625 = 3.59375. EXACTFIT scales each axis alone
            // (2.8125 by 10), WIDTHFIT with BOTTOM gives -3.59375, and HEIGHTFIT with LEFT gives
            // -2.8125 + 10 = 7.1875.
            var fit = prefab.AddComponent<ScreenFit>();
            // scale x, y and position x, y for each fit and pivot
            foreach (var (type, x, y, want) in new[] {
                (ScreenFit.FitType.NOBORDER, ScreenFit.X_Pivot.RIGHT, ScreenFit.Y_Pivot.TOP, new Vector4(10, 10, -7.1875f, 0)),
                (ScreenFit.FitType.SHOWALL, ScreenFit.X_Pivot.CENTER, ScreenFit.Y_Pivot.TOP, new Vector4(2.8125f, 2.8125f, 0, 3.59375f)),
                (ScreenFit.FitType.EXACTFIT, ScreenFit.X_Pivot.LEFT, ScreenFit.Y_Pivot.BOTTOM, new Vector4(2.8125f, 10, 0, 0)),
                (ScreenFit.FitType.WIDTHFIT, ScreenFit.X_Pivot.CENTER, ScreenFit.Y_Pivot.BOTTOM, new Vector4(2.8125f, 2.8125f, 0, -3.59375f)),
                (ScreenFit.FitType.HEIGHTFIT, ScreenFit.X_Pivot.LEFT, ScreenFit.Y_Pivot.CENTER, new Vector4(10, 10, 7.1875f, 0)) })
            {
                (fit.Type, fit.xPivot, fit.yPivot) = (type, x, y);
                var t = Object.Instantiate(prefab).transform; // fits on Awake
                Assert.Equal(want, new Vector4(t.localScale.x, t.localScale.y, t.localPosition.x, t.localPosition.y));
            }

            var particles = new GameObject("spark");
            var main = particles.AddComponent<ParticleSystem>().main;
            // The two-second lifetime is outlasted by the 2.1 s run below.
            main.startLifetime = 2;
            var touch = new GameObject("touch").AddComponent<TouchParticles>();
            (touch.particlesAsset, touch.myCanvas) = (particles, new GameObject("Canvas").AddComponent<Canvas>());
            Host.Frame();
            // The tap is 100 pixels right of the 1080x1920 screen's centre (540, 960), and the
            // copy appears at (100, 0, 0).
            Host.Tap(new Vector2(640, 960));
            Host.Frame();
            // The template particles object is itself a root object, so it is left out; exactly
            // one new particle system must remain.
            var spawned = Host.RootObjects().Where(g => g != particles && g.GetComponent<ParticleSystem>()).ToList();
            Assert.Equal(new Vector3(100, 0, 0), spawned.Single().transform.position);
            Host.RunFor(2.1f);
            // After 2.1 s the spawned copy has been destroyed and compares false.
            Assert.False(spawned[0]);
        }

        static string B64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        /// <summary>
        /// Sends the message with ' turned to " and returns the editor's raw answer, which may be
        /// null.
        /// </summary>
        static string Say(string json) => EditorInteractManager.Instance.InstantMessage(Q(json));
        /// <summary>
        /// Used by the editor tests and the pack: a character group mina whose face variable takes
        /// a or b, and a background image bg.
        /// </summary>
        const string Canvas = "<canvas width='100' height='200'><layer name='character' camera='character'/><group id='mina' type='character'><variants name='face' default='a'><image name='a' path='a.tga'/><image name='b' path='b.tga'/></variants></group><image id='bg' type='background' path='bg.tga'/></canvas>";

        [Fact]
        public void EditorMessagesAnswerWithTheResultsTheCodeBuilds()
        {
            using var game = new Game(start: false);
            // Say goes through EditorInteractManager.Instance, so the manager must exist before
            // any message is sent.
            new GameObject("EditorInteractManager").AddComponent<EditorInteractManager>();
            Serve(("c.xml", Canvas));
            // Ping's answer is compared whole: the request id is echoed and the result Pong is
            // unquoted.
            Assert.Equal(Q("{ 'requestID' : '1', 'success' : true, 'result' : Pong }"), Say("{'cmd_':'Ping','requestID':'1'}"));
            // The text line becomes a ContentCommand with Id 1, and the @mina line becomes a
            // CharacterCommand with Id 2, whose argument is taken from inside the parentheses.
            Assert.Contains(Q("'result' : [{'ContentCommand':{'NickName':'Mina','Text':'hi','Id':1}},{'CharacterCommand':{'Name':'mina','FuncName':'speak','Args':['v.lip'],'Id':2}}]"),
                Say("{'cmd_':'ParseScript','requestID':'2','textBase64':'" + B64("Mina: hi\n@mina speak(v.lip)") + "'}"));
            // the assets of the nodes and sounds the script names, then the canvas itself
            Assert.Contains(Q("'result' : ['v.lip','m.ogg','a.tga','b.tga','bg.tga','c.xml']"),
                Say("{'cmd_':'GetAssetsList','requestID':'3','canvasURL':'c.xml','scriptBase64':'" + B64("@mina speak(v.lip)\nbgm(m.ogg)\nbackground(bg)") + "'}"));
            // the canvas of the last assets list answers the type queries
            Assert.Contains(Q("[{'id':'mina','name':'mina','type':'character','variables':[{'Key':'face','Value':['a','b']}]}]"), Say("{'cmd_':'GetCanvasTypes','requestID':'4','type':'character'}"));
            // namesOnly leaves the variables out, sending them as null.
            Assert.Contains(Q("'variables':null"), Say("{'cmd_':'GetCanvasTypes','requestID':'4','namesOnly':true}"));

            Say("{'cmd_':'Pause','paused':true}");
            // Pausing stops game time; unpausing sets the scale back to 1, which is checked below.
            Assert.Equal(0, Time.timeScale);
            Say("{'cmd_':'Pause','paused':false}");
            Say("{'cmd_':'OnKey','shift':true,'ctrl':false}");
            Say("{'cmd_':'SetURLPrefix','prefix':'http://editor.example/'}");
            Assert.Equal((1f, true, false, "http://editor.example/"), (Time.timeScale, EditorInteractManager.ShiftButton, EditorInteractManager.CtrlButton, EditorResProvider.GetURLPrefix()));
        }

        [Fact]
        public void EditorMessagesThatCannotBeAnsweredGiveNothingOrTheirError()
        {
            using var game = new Game(start: false);
            new GameObject("EditorInteractManager").AddComponent<EditorInteractManager>();
            // Serve with no files still sets the provider, so missing files are looked up in the
            // media folder.
            Serve();
            // Each message is left unclosed so that the request id can be appended below; every
            // one must answer success false with its error text.
            foreach (var (error, json) in new[] { ("Canvas not loaded", "{'cmd_':'GetCanvasTypes'"), ("unable to parse script", "{'cmd_':'ParseScript','textBase64':'" + B64("if x ==") + "'"),
                ("unable to read file", "{'cmd_':'ParseScript','url':'missing.txt'"), ("Invalid args", "{'cmd_':'GetAssetsList','scriptURL':'missing.txt'"),
                ("Canvas not found", "{'cmd_':'GetAssetsList','canvasURL':'missing.xml','scriptBase64':'" + B64("hi") + "'") })
                Assert.Equal(Q("{ 'requestID' : '9', 'success' : false, 'error' : '" + error + "' }"), Say(json + ",'requestID':'9'}"));
            // no JSON or no command: null; no request id: empty; a command the editor does not know: null
            Assert.Equal(new[] { null, null, "", null }, new[] { "not json", "{'requestID':'9'}", "{'cmd_':'Ping'}", "{'cmd_':'Bogus','requestID':'9'}" }.Select(Say));
        }

        /// <summary>
        /// The text shown in the game's text box, or null while no GameUIManager or text view
        /// exists.
        /// </summary>
        static string Line => GameUIManager.IsInstantiated() && GameUIManager.Instance.GameText ? GameUIManager.Instance.GameText.context.text : null;

        [Fact]
        public void EditorStartRunsAScriptOrThePacksManifestAndAppliesSceneStates()
        {
            // Unlike the other tests here, this game is started and runs its first episode.
            using var game = new Game();
            Assert.Null(Say("{'cmd_':'ApplySceneState','state':{}}")); // before any module registers
            game.Server.User.Nicknames[1] = "Kai";
            game.Until(() => Line == "The rain had not stopped for three days.", "the first episode");
            // The pack is a zip of a manifest, the canvas and two chapter scripts; the manifest
            // names one.txt as chapter 1 and lists both scripts as assets.
            var pack = Path.Combine(Host.CachePath, "pack.zip");
            var manifest = "<manifest package='editor.pack'><engine version='1'/><episodes><episode id='1'><chapters><chapter id='1' path='one.txt' canvas='c.xml'><assets>" +
                "<asset hash='1' path='one.txt'/><asset hash='2' path='two.txt'/></assets></chapter></chapters></episode></episodes></manifest>";
            // Each entry's text passes through Q, so the single quotes in the manifest and the
            // canvas become double quotes inside the zip.
            using (var zip = ZipFile.Open(pack, ZipArchiveMode.Create))
                foreach (var (n, t) in new[] { ("manifest.xml", manifest), ("c.xml", Canvas), ("one.txt", "Mina: from the pack"), ("two.txt", "Mina: from the manifest sent") })
                    using (var w = new StreamWriter(zip.CreateEntry(n).Open())) w.Write(Q(t));
            // Stop, a frame for the old views to go (their fade's OnDestroy stops any "screenFade" tween), then Start
            void Start(string args) { Say("{'cmd_':'Stop'}"); Host.Frame(); Say("{'cmd_':'Start'" + args + "}"); }

            Start(",'pack':'none.zip','scriptBase64':'" + B64("hi") + "'"); // a bad pack starts nothing
            Assert.Null(GameManager.Instance.ActiveThread);
            // The script sent replaces the pack's chapter, so the first line shown is "hello
            // editor".
            Start(",'pack':'" + pack + "','canvasURL':'c.xml','scriptBase64':'" + B64("Mina: hello editor\nMina: two") + "'");
            // Before the script runs, the game asks for the player's name, which is answered by
            // pressing OK.
            game.Until(() => Host.Press("m_okButton"), "the player's name asked for drama 0 (not in editor mode)");
            game.Until(() => Line == "hello editor", "the script sent");
            Assert.Contains(Q("'text':'hello editor'"), Say("{'cmd_':'GetSceneState','requestID':'1'}"));
            // force applies the state at once, and its permanent ui text replaces the line shown.
            Say("{'cmd_':'ApplySceneState','force':true,'state':{'permanent':{'ui':{'speakerName':'Kai','text':'applied'}},'immediate':{}}}");
            Assert.Equal("applied", Line);
            Assert.Contains(Q("'text':'applied'"), Say("{'cmd_':'GetAppliedSceneState','requestID':'2'}"));

            // With only the pack given, the manifest's chapter one.txt plays.
            Start(",'pack':'" + pack + "'");
            game.Until(() => Line == "from the pack", "the pack's chapter");
            // The manifest sent points chapter 1 at two.txt instead, and the next Start, given no
            // arguments, plays that chapter.
            Say("{'cmd_':'LoadManifestBase64','manifest':'" + B64(manifest.Replace("path='one.txt' canvas", "path='two.txt' canvas")) + "'}");
            Start("");
            game.Until(() => Line == "from the manifest sent", "the chapter of the manifest sent");
        }
    }
}
