using ObvaRo.Config;
using ObvaRo.Macro;
using ObvaRo.ObvaRo3;
using ObvaRo.PriroRa.Options;
using Xunit;

namespace ObvaRo.Tests
{
    /// <summary>
    /// Every test here runs against the simulated units and the shared configuration store the base
    /// class provides.
    /// </summary>
    public class OptionTests : SimulatedDevicesTest
    {
        [Fact]
        public void OptionsAreKeptBetweenRuns()
        {
            var options = new OptionValues();
            // Before anything is written under a new key, it reads back the defaults: a delay of
            // 50 and network search on.
            options.Load("OptionsKept");
            Assert.Equal(50, options.PostActionDelay);
            Assert.True(options.DoIrNetBoxSearch);
            options.PostActionDelay = 120;
            options.EnableIROnStartup = true;
            options.HideOnMinimize = true;
            options.MouseAccelerationFactor = 70;
            options.MouseMaxSpeed = 44;
            options.SetRRParams = true;
            options.DoIrNetBoxSearch = false;
            options.MacroOrdering = MacroQueue.MacroOrdering.Interleave;
            // The timing values are set only after LoadRRParams, so the setters below, not the
            // load, decide what a second load reads back.
            options.LoadRRParams("OptionsKept", null);
            options.RRMinPauseValue = 21.5;
            options.RRLengthDeltaValue = 0.125;
            options.RRMaxLengthsValue = 12;

            // A fresh instance sees only what the setters stored. Each value must survive being
            // written and loaded again, with no explicit save.
            var again = new OptionValues();
            again.Load("OptionsKept");
            again.LoadRRParams("OptionsKept", null);
            Assert.Equal(120, again.PostActionDelay);
            Assert.True(again.EnableIROnStartup && again.HideOnMinimize && again.SetRRParams);
            Assert.False(again.DoIrNetBoxSearch);
            Assert.Equal(70, again.MouseAccelerationFactor);
            Assert.Equal(44, again.MouseMaxSpeed);
            Assert.Equal(MacroQueue.MacroOrdering.Interleave, again.MacroOrdering);
            Assert.Equal(21.5, again.RRMinPauseValue);
            Assert.Equal(0.125, again.RRLengthDeltaValue);
            Assert.Equal(12, again.RRMaxLengthsValue);
        }

        [Fact]
        public void TimingValuesAreSeededFromTheDevice()
        {
            var input = (IObvaRo3)System.Linq.Enumerable.First(Util.RRUtil.FindRedRats(), li => li.Name == "input1").GetObvaRo();
            input.Connect();
            // Only the pause and the number of lengths are changed on the unit. The length delta
            // is whatever the unit already holds.
            input.MinPauseSize = 30.25;
            input.MaxNumLengths = 8;
            var options = new OptionValues();
            options.LoadRRParams("Seeded", input);
            Assert.Equal(30.25, options.RRMinPauseValue);
            Assert.Equal(0.056, options.RRLengthDeltaValue);
            Assert.Equal(8, options.RRMaxLengthsValue);
        }

        [Fact]
        public void CorruptStoredValuesHealThemselves()
        {
            // Text that parses neither as an ordering nor as a number is written straight into the
            // store before loading.
            Configuration.Provider.GetOrCreateValue("Corrupt", "MacroOutput", "", false).Value = "NoSuchOrdering";
            Configuration.Provider.GetOrCreateValue("Corrupt", "MinPauseValue", "", false).Value = "fast";
            var options = new OptionValues();
            options.Load("Corrupt");
            options.LoadRRParams("Corrupt", null);
            // Loading falls back to the defaults and writes them back, so the store no longer
            // holds the bad text.
            Assert.Equal(MacroQueue.MacroOrdering.ByFrequency, options.MacroOrdering);
            Assert.Equal("ByFrequency", Configuration.Provider.GetOrCreateValue("Corrupt", "MacroOutput", null, false).StringValue);
            Assert.Equal(18.05, options.RRMinPauseValue);
            Assert.Equal(18.05, System.Convert.ToDouble(Configuration.Provider.GetOrCreateValue("Corrupt", "MinPauseValue", null, false).Value));
        }
    }
}
