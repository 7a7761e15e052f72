/*
 * Loads a sample project settings file through audProjectSettings and checks the value each
 * accessor returns, section by section. Other tests cover platform switching and {platform} tokens
 * in paths, and rejection of an incomplete file. They also cover the strict yes/no parser and the
 * error messages that WaveSlotCheckerSettings and audDataBuilderSettings give for missing or bad
 * fields. WriteTemp is also used by the ObjectHashGeneration tests to put their inputs on disk.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using rage;
using Xunit;

namespace Tests.Rage
{
    public class ProjectSettingsTests
    {
        /// <summary>
        /// The sample holds a few things the parser must skip: an XML comment among the platforms,
        /// an element other than Plugin among the plugins, and a second, empty
        /// MetadataCompilerJitPaths. The asserts below expect two platforms, two plugins and only
        /// jit1.
        /// </summary>
        private const string Settings = @"<ProjectSettings name='Demo'>
  <PlatformSettings>
    <Platform name='PlayStation 3'><Tag>PS3</Tag><BigEndian>yes</BigEndian><BuildOutput>out\ps3</BuildOutput><BuildInfo>info\ps3</BuildInfo><WaveMemory>1024</WaveMemory><AlignmentSamples>64</AlignmentSamples><Encoder>atrac</Encoder><StreamingPacketBytes>2048</StreamingPacketBytes></Platform>
    <!-- comment -->
    <Platform name='PC'><Tag>PC</Tag><BigEndian>no</BigEndian><BuildInfo>info\pc</BuildInfo><BuildEnabled>no</BuildEnabled></Platform>
  </PlatformSettings>
  <AssetPaths><AssetServer>server</AssetServer><AssetProject>//depot/audio</AssetProject><SoundXml>c:\objects\</SoundXml><WaveInput>c:\waves</WaveInput><WaveSlotSettings>slots.xml</WaveSlotSettings></AssetPaths>
  <StaticWaveSlotSettings><File platform='PS3'>ps3.xml</File><File platform='PC'>pc.xml</File></StaticWaveSlotSettings>
  <BuildServer><Path>c:\build</Path><BuildToolsPath>c:\tools</BuildToolsPath><ServerHost>localhost</ServerHost><ServerPort>4000</ServerPort><AssetUser>builder</AssetUser><AssetPassword>pw</AssetPassword><AssetClient>client</AssetClient><EnableEncryption>yes</EnableEncryption></BuildServer>
  <BuildPipeline><PreBuilder name='pre'/><Builder name='one'/><Builder name='two'/><PostBuilder name='post'/></BuildPipeline>
  <WaveAttributes><WaveAttribute>Compression</WaveAttribute><WaveAttribute>SampleRate</WaveAttribute><PresetPath>presets.xml</PresetPath></WaveAttributes>
  <MetadataSettings>
    <MetadataFile><Name>Sounds</Name><Type>SOUNDS</Type><OutputFile>sounds.dat</OutputFile><ShowInBrowser>false</ShowInBrowser><Plugins><Path>a.dll</Path></Plugins><GenerateMetadata x='1'><Item/></GenerateMetadata></MetadataFile>
    <MetadataType><Type>Sounds</Type><ObjectDefinition><DefinitionsFile>defs.xml</DefinitionsFile><ClassPrefix>aud</ClassPrefix></ObjectDefinition><CanAudition>yes</CanAudition></MetadataType>
    <MetadataCompilerPath>c:\compiler</MetadataCompilerPath>
    <BackupWorkingPath>c:\backup</BackupWorkingPath>
    <MetadataCompilerJitPaths><MetadataCompilerJitPath>jit1</MetadataCompilerJitPath></MetadataCompilerJitPaths>
    <MetadataCompilerJitPaths/>
  </MetadataSettings>
  <RAVEPlugins><Plugin name='a'/><Other/><Plugin name='b'/></RAVEPlugins>
  <BuildModules><BuildModule>m</BuildModule></BuildModules>
  <WaveRefs><Skip>skip1</Skip></WaveRefs>
  <Use3ByteNameTableOffset>no</Use3ByteNameTableOffset>
  <DefaultModelPath>model</DefaultModelPath>
  <PedVoiceSettings><Voice><Episode>1</Episode><SpeechPack>pack</SpeechPack><IdePath>ide</IdePath><GameObjectPath>go</GameObjectPath></Voice></PedVoiceSettings>
  <BatchBuilds><BuildSet name='nightly'><BuildElement name='Sounds' type='metadata'/><BuildElement name='SFX' type='Waves'/></BuildSet></BatchBuilds>
  <PlaceholderSpeechGenerationSettings><DialoguePath>dialogue</DialoguePath><CharacterVoiceConfig>voices.xml</CharacterVoiceConfig></PlaceholderSpeechGenerationSettings>
  <GlobalVariablesList>globals.xml</GlobalVariablesList>
  <AudioDataBuilderSettings><Mail><Host>mail</Host><Addresses><Address>a@b.com</Address></Addresses></Mail></AudioDataBuilderSettings>
  <FailBuildAtStage>stage</FailBuildAtStage>
  <WaveGestureContextList>gestures</WaveGestureContextList>
  <P4vPath>p4v</P4vPath>
  <WaveSlotChecker><SmtpPort>25</SmtpPort><Limits><Limit slot='speech' maxSize='100' platform='ps3;pc;'/></Limits></WaveSlotChecker>
  <WavePackGroups><Group><Pack>a</Pack><Pack>b</Pack></Group><Group><Pack>c</Pack></Group></WavePackGroups>
</ProjectSettings>";

        /// <summary>
        /// Each call writes to a new GUID-named file in the temp folder; the files are never
        /// deleted.
        /// </summary>
        internal static string WriteTemp(string content, string extension = ".xml")
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void LoadsEverySection()
        {
            var s = new audProjectSettings(WriteTemp(Settings));

            Assert.Equal("Demo", s.GetProjectName());
            Assert.Equal(2, s.GetPlatformSettings().Count);
            // The first platform listed is the current one, so the big-endian flag and the 1024
            // wave memory come from it.
            Assert.True(s.IsBigEndian());
            Assert.Equal(1024, s.GetCurrentPlatform().MaxWaveMemory);
            // The second platform turns BuildEnabled off and says nothing about getting latest,
            // yet GetLatestEnabled is expected to be true.
            Assert.False(((PlatformSetting)s.GetPlatformSettings()[1]).BuildEnabled);
            Assert.True(((PlatformSetting)s.GetPlatformSettings()[1]).GetLatestEnabled);
            Assert.Equal("//depot/audio", s.GetAssetProject());
            // The trailing backslash of the sound XML path is kept as written.
            Assert.Equal(@"c:\objects\", s.GetSoundXmlPath());
            Assert.Equal("pc.xml", s.GetStaticWaveSlotPaths()["PC"]);
            Assert.Equal(4000, s.GetServerPort());
            Assert.True(s.ShouldEncrypt());
            // Builders lists only the Builder elements, in file order; the pre-builders and
            // post-builders are kept apart.
            Assert.Equal(new[] { "one", "two" }, s.GetBuilders().Cast<audBuildComponent>().Select(b => b.Name));
            Assert.Equal("post", ((audBuildComponent)s.GetPostBuilders()[0]).Name);
            Assert.Equal(new[] { "Compression", "SampleRate" }, s.GetWaveAttributes());
            Assert.Equal("presets.xml", s.GetPresetPath());
            var file = s.GetMetadataSettings().Single();
            Assert.False(file.ShowInBrowser);
            Assert.True(file.ShouldTransform);
            // GenerateMetadata elements are kept whole, so their attributes can still be read.
            Assert.Equal("1", file.GenerateMetadataElements[0].Attribute("x").Value);
            var type = s.GetMetadataTypes().Single();
            // The type reads SOUNDS although the MetadataType element says Sounds.
            Assert.Equal("SOUNDS", type.Type);
            Assert.Equal("aud", type.ObjectDefinitions[0].ClassPrefix);
            Assert.Equal(new[] { "jit1" }, s.MetadataCompilerJitPaths);
            Assert.Equal(@"c:\backup", s.GetBackupWorkingPath());
            Assert.Equal(2, s.GetRavePlugins().Length);
            Assert.Single(s.BuildModules);
            Assert.Equal("skip1", s.WaveRefsToSkip()[0]);
            Assert.False(s.Use3ByteNameTableOffset());
            Assert.Equal("go", s.GetPedVoiceSettings()[0].SpeechObjectPath);
            var set = s.BatchBuilds.Single();
            // The lower-case metadata attribute and Waves both parse to their enum names, Metadata
            // and Waves.
            Assert.Equal(new[] { "Metadata", "Waves" }, set.BuildElements.Select(e => e.Type.ToString()));
            Assert.Equal("voices.xml", s.PlaceholderSpeechGenerationSettings.CharacterVoiceConfigPath);
            Assert.Equal("a@b.com", s.AudioDataBuilderSettings.MailSettings.Addresses[0]);
            Assert.Equal("p4v", s.P4vPath);
            // One limit whose platform list names both platforms, with a trailing semicolon, lands
            // in both lists, and its slot name speech is keyed in upper case.
            Assert.Equal(s.WaveSlotCheckerSettings.WaveSlotLimitsPs3, s.WaveSlotCheckerSettings.WaveSlotLimitsPc);
            Assert.Equal("SPEECH", s.WaveSlotCheckerSettings.WaveSlotLimitsPc[0].Key);
            // Pack counts per group, in file order: two, then one.
            Assert.Equal(new[] { 2, 1 }, s.WavePackGroups.Select(g => g.Count));
        }

        [Fact]
        public void SwitchesPlatformAndResolvesPaths()
        {
            var s = new audProjectSettings(WriteTemp(Settings));

            // The {platform} token becomes the current tag, and the whole result is upper-cased.
            Assert.Equal(@"X\PS3\Y", s.ResolvePath(@"x\{platform}\y"));
            // Tags are matched case-sensitively, so pc fails and the current platform stays as it
            // was.
            Assert.False(s.SetCurrentPlatformByTag("pc"));
            Assert.Equal("PS3", s.GetPlatformTag());
            Assert.True(s.SetCurrentPlatformByTag("PC"));
            Assert.Equal(@"info\pc", s.GetBuildInfoPath());
            // The token itself is found in any case, so x\{PLATFORM}\y becomes X\PC\Y. A path with
            // no token comes back unchanged, lower case included.
            Assert.Equal(@"X\PC\Y", s.ResolvePath(@"x\{PLATFORM}\y"));
            Assert.Equal("no token", s.ResolvePath("no token"));
        }

        [Fact]
        public void RejectsAFileThatIsNotProjectSettings()
        {
            // Assert.Throws needs exactly System.Exception, not a subclass, for an empty
            // ProjectSettings root.
            Assert.Throws<Exception>(() => new audProjectSettings(WriteTemp("<ProjectSettings/>")));
        }

        [Fact]
        public void ParseBoolValueTakesOnlyYesOrNo()
        {
            var doc = new XmlDocument();
            Func<string, XmlNode> node = text => { var e = doc.CreateElement("Flag"); e.InnerText = text; return e; };

            // Case is ignored, but only the words yes and no are accepted: true and a leading
            // space both raise FormatException.
            Assert.True(audProjectSettings.ParseBoolValue(node("YES")));
            Assert.False(audProjectSettings.ParseBoolValue(node("no")));
            Assert.Throws<FormatException>(() => audProjectSettings.ParseBoolValue(node("true")));
            Assert.Throws<FormatException>(() => audProjectSettings.ParseBoolValue(node(" yes")));
        }

        /// <summary>
        /// Each row leaves out or spoils one field and expects the message to mention it. Missing
        /// attributes are named in single quotes; a negative size names maxSize, an unknown
        /// platform is named, and a port that is not a number brings up SMTP.
        /// </summary>
        [Theory]
        [InlineData("<WaveSlotChecker><Limits><Limit maxSize='1' platform='pc'/></Limits></WaveSlotChecker>", "'slot'")]
        [InlineData("<WaveSlotChecker><Limits><Limit slot='a' platform='pc'/></Limits></WaveSlotChecker>", "'maxSize'")]
        [InlineData("<WaveSlotChecker><Limits><Limit slot='a' maxSize='1'/></Limits></WaveSlotChecker>", "'platform'")]
        [InlineData("<WaveSlotChecker><Limits><Limit slot='a' maxSize='-1' platform='pc'/></Limits></WaveSlotChecker>", "maxSize")]
        [InlineData("<WaveSlotChecker><Limits><Limit slot='a' maxSize='1' platform='wii'/></Limits></WaveSlotChecker>", "wii")]
        [InlineData("<WaveSlotChecker><SmtpPort>x</SmtpPort></WaveSlotChecker>", "SMTP")]
        public void WaveSlotCheckerRejectsMissingOrBadFields(string xml, string message)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);

            Assert.Contains(message, Assert.ThrowsAny<Exception>(() => new WaveSlotCheckerSettings(doc.DocumentElement)).Message);
        }

        /// <summary>
        /// Each row expects a message naming what is wrong: no Mail element, no host, no addresses,
        /// or an address that is rejected and quoted in the message.
        /// </summary>
        [Theory]
        [InlineData("<S/>", "Mail")]
        [InlineData("<S><Mail><Addresses><Address>a@b.com</Address></Addresses></Mail></S>", "host")]
        [InlineData("<S><Mail><Host>h</Host></Mail></S>", "No e-mail")]
        [InlineData("<S><Mail><Host>h</Host><Addresses><Address>nobody</Address></Addresses></Mail></S>", "nobody")]
        public void DataBuilderSettingsRejectsMissingFields(string xml, string message)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);

            Assert.Contains(message, Assert.ThrowsAny<Exception>(() => new audDataBuilderSettings(doc.DocumentElement)).Message);
        }
    }
}
