/*
 * Loads the RaveSample into the static RaveInstance and checks what the bank managers build from
 * it: banks by name, lookup tables of objects keyed by type and "BASE", references resolved
 * between objects, and the templates given to the compiler. The second test edits a bank through
 * its XmlDocument, saves it, and then forces a save to fail. Both tests call sample.Load first and
 * then read global RaveInstance state.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Rave.Instance;
using Rave.Types.Infrastructure.Structs;
using Rave.Types.ObjectBanks;
using Xunit;

namespace Tests.Rave
{
    [Collection("Rave")]
    public class XmlBankManagerTests
    {
        [Fact]
        public void LoadsBanksObjectsTemplatesAndReferences()
        {
            using (var sample = new RaveSample())
            {
                sample.Load();

                var sounds = RaveInstance.ObjectLookupTables[new ObjectLookupId("SOUNDS", "BASE")];
                // 18 is the number of SOUNDS objects across all the sample's sound banks.
                Assert.Equal(18, sounds.Count);
                // The lookup by "turbo_synth" finds the object listed elsewhere as "TURBO_SYNTH".
                // Each object also keeps the bank it came from.
                Assert.Equal("Synths", ((XmlBank)sounds["turbo_synth"].Bank).Name);
                // The expected order of the banks here is alphabetical.
                Assert.Equal(new[] { "Collisions", "Doors", "ScriptSounds", "Synths" }, RaveInstance.AllBankManagers["SOUNDS"].Banks.Select(b => b.Name));
                // "SYNTHS" finds the bank named "Synths", so a bank lookup by name does not depend
                // on case.
                Assert.NotNull(RaveInstance.AllBankManagers["SOUNDS"].FindObjectBankByName("SYNTHS"));

                var glass = RaveInstance.ObjectLookupTables[new ObjectLookupId("GAMEOBJECTS", "BASE")]["GLASS"];
                var references = glass.References.ToList();
                // References appear in the order of the object's fields.
                Assert.Equal(new[] { "HardImpact", "SoftImpact", "ScrapeSound", "BreakSound" }, references.Select(r => r.Node.Name));
                Assert.Same(sounds["GLASS_HARD"], references[0].ObjectInstance);
                // BreakSound names no loaded object, so the reference is kept with a null
                // ObjectInstance rather than dropped.
                Assert.Null(references[3].ObjectInstance);
                Assert.Equal(new[] { "ENGINE_SYNTH", "TURBO_SYNTH" },
                             sounds["ENGINE_SYNTH_SOUND"].References.Select(r => r.ObjectInstance.Name));

                var templates = RaveInstance.AllBankManagers["SOUNDS_TEMPLATE"];
                // Templates live in a separate "SOUNDS_TEMPLATE" manager with a single bank. The
                // SOUNDS compiler sees the one template, COLLISION_IMPACT.
                Assert.Equal("SoundTemplates", templates.Banks.Single().Name);
                Assert.Equal(new[] { "COLLISION_IMPACT" },
                             RaveInstance.XmlBankCompiler.MetadataManagers["SOUNDS"].Compiler.Templates.Keys);
            }
        }

        [Fact]
        public void SavesChangedBanksAndFailsWhenABankCannotBeWritten()
        {
            using (var sample = new RaveSample())
            {
                sample.Load();
                var synths = RaveInstance.AllBankManagers["SOUNDS"].FindObjectBankByName("Synths");
                var collisions = RaveInstance.AllBankManagers["SOUNDS"].FindObjectBankByName("Collisions");
                Assert.False(synths.IsDirty);

                // Editing the bank's Document is enough to set IsDirty; no separate call marks the
                // bank changed.
                synths.Document.SelectSingleNode("//ModularSynth[@name='WIND_SYNTH']").InnerXml = "<ExportForGame>yes</ExportForGame>";
                Assert.True(synths.IsDirty);
                // SaveAllBanks writes the dirty bank to its FilePath and clears its flag, as the
                // reload of the file confirms.
                XmlBankManager.SaveAllBanks(RaveInstance.AllBankManagers);

                Assert.False(synths.IsDirty);
                var saved = new XmlDocument();
                saved.Load(synths.FilePath);
                Assert.Equal("yes", saved.SelectSingleNode("//ModularSynth[@name='WIND_SYNTH']/ExportForGame").InnerText);

                // A read-only bank file makes UpdateBanksStatus leave that bank out of
                // CheckedOutBanks.
                File.SetAttributes(collisions.FilePath, FileAttributes.ReadOnly);
                XmlBankManager.UpdateBanksStatus();
                Assert.DoesNotContain(collisions, RaveInstance.CheckedOutBanks);
                File.Delete(collisions.FilePath);
                // A directory now stands at the bank's path, so writing the file must fail.
                // Removing a child element makes the bank dirty, so SaveAllBanks does try to write
                // it.
                Directory.CreateDirectory(collisions.FilePath);
                collisions.Document.DocumentElement.RemoveChild(collisions.Document.DocumentElement.FirstChild);
                // The write failure surfaces as an ApplicationException, and the bank remains
                // dirty afterwards.
                Assert.Throws<ApplicationException>(() => XmlBankManager.SaveAllBanks(RaveInstance.AllBankManagers));
                Assert.True(collisions.IsDirty);
            }
        }
    }
}
