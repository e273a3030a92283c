/*
 * Checks how GameState applies and tests its stored values, using keys whose first sign picks the
 * store: "+" for counters, "#" for flags and "@" for strings. Definitions parsed from JSON go
 * through ExecuteDefines, and the static counterChanges and flagChanges events are watched while
 * they run. Requirement lists are checked with CheckRequirementList. Malformed JSON must come back
 * as a failed fsResult from the shared serializer.
 */
using System.Collections.Generic;
using BririRel.Serialization;
using BririRel.Serialization.Schema;
using BririRel.State;
using FullSerializer;
using Xunit;

namespace Game.Tests
{
    public class GameStateTests : TestGame
    {
        [Fact]
        public void Defines_apply_every_operator_and_reach_listeners()
        {
            var state = GameState.CreateNew();
            EAStateChange<int> counters = null;
            EAStateChange<bool> flags = null;
            void OnCounters(object s, EAStateChange<int> e) => counters = e;
            void OnFlags(object s, EAStateChange<bool> e) => flags = e;
            // Both events are static, so the handlers are removed in the finally block to keep
            // later tests from calling into this one.
            GameState.counterChanges += OnCounters;
            GameState.flagChanges += OnFlags;
            try
            {
                // The chain runs left to right: =10 gives 10, +5 gives 15, -3 gives 12, *2 gives
                // 24, /4 gives 6 and %4 gives 2, the value asserted below.
                state.ExecuteDefines(Parse<Definitions>(
                    @"{ ""+ia/test/set"": 7, ""+ia/test/chain"": [""=10"", ""+5"", ""-3"", ""*2"", ""/4"", ""%4""],
                        ""#ia/test/open"": true, ""@ia/test/name"": ""brick"" }"));
            }
            finally
            {
                GameState.counterChanges -= OnCounters;
                GameState.flagChanges -= OnFlags;
            }

            Assert.Equal(7, state.GetCounterValue("ia/test/set"));
            Assert.Equal(2, state.GetCounterValue("ia/test/chain"));
            Assert.True(state.GetFlagValue("ia/test/open"));
            Assert.Equal("brick", state.GetStringValue("ia/test/name"));
            // The handlers keep only the last event they receive, and the checks expect that event
            // to carry the final values.
            Assert.True(counters.Check("ia/test/chain", 2));
            Assert.True(flags.Check("ia/test/open", true));
        }

        [Fact]
        public void Requirement_lists_are_an_or_of_ands()
        {
            var state = GameState.CreateNew();
            state.ExecuteDefines(Parse<Definitions>(@"{ ""+ia/test/coins"": 3, ""#ia/test/door"": true }"));

            // With coins at 3, the first alternative (>5) fails but every test in the second holds
            // (3>=3, 3<=3, 3!=4, door true), so the list passes. In the failing list, <3 fails and
            // =3 holds, but door false does not.
            var passes = Parse<List<Requirements>>(
                @"[ { ""+ia/test/coins"": "">5"" }, { ""+ia/test/coins"": ["">=3"", ""<=3"", ""!=4""], ""#ia/test/door"": true } ]");
            var fails = Parse<List<Requirements>>(
                @"[ { ""+ia/test/coins"": ""<3"" }, { ""+ia/test/coins"": ""=3"", ""#ia/test/door"": false } ]");

            Assert.True(state.CheckRequirementList(passes));
            Assert.False(state.CheckRequirementList(fails));
            // An empty list counts as met.
            Assert.True(state.CheckRequirementList(new List<Requirements>()));
        }

        [Fact]
        public void Broken_definitions_and_interactions_fail_their_load_instead_of_throwing()
        {
            // Calls TryDeserialize directly rather than Parse, so a bad document shows up as a
            // failed result that can be asserted.
            static fsResult Load<T>(string json)
            {
                object value = null;
                return SerializationSystem.Serializer.TryDeserialize(fsJsonParser.Parse(json), typeof(T), ref value);
            }

            // "+2.5" is not a whole-number step, so loading the definitions must fail.
            Assert.True(Load<Definitions>(@"{ ""+ia/test/coins"": ""+2.5"" }").Failed);
            // An interaction with only a root and no entries must fail to load.
            Assert.True(Load<Interaction>(@"{ ""root"": ""start"" }").Failed);
        }
    }
}
