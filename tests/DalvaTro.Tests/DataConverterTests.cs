/*
 * Tests round trips between the EQ and gesture model objects and the LibControl structs through
 * DataConverter. Band builds one EQ band, which the EQ tests turn into a struct and read back. The
 * gesture tests check the fixed order of the ten left and right gesture slots, and how a list maps
 * back to settings when it holds repeated or group entries.
 */
using System.Collections.Generic;
using DalvaTro.Model;
using DalvaTro.Utility;
using Xunit;
using GestureId = DalvaTro.Model.GardavexGestureInfo.GestureId;

namespace DalvaTro.Tests
{
    public class DataConverterTests
    {
        /// <summary>
        /// Builds a band through its four setters, so each test can give type, gain, frequency and
        /// Q in one call.
        /// </summary>
        private static GardavexEQPayload.EQIDParam Band(int type, float gain, float freq, float q)
        {
            var band = new GardavexEQPayload.EQIDParam();
            band.setBandType(type);
            band.setGainValue(gain);
            band.setFrequency(freq);
            band.setQValue(q);
            return band;
        }

        [Fact]
        public void EqBandsGoToTheSdkStructAndComeBack()
        {
            // The two bands differ in every field and are not in type order, so a swapped or
            // sorted band would fail the checks below.
            var bands = new List<GardavexEQPayload.EQIDParam> { Band(2, -3.5f, 1000f, 0.7f), Band(1, 6f, 125f, 2f) };

            LibControl.EqPayload payload = DataConverter.ConvertToEqPayloadStruct(bands);
            Assert.Equal(2, payload.bandCount);
            // The test expects the struct to carry a sample rate of 44100 and index 0 whatever the
            // bands hold.
            Assert.Equal(44100, payload.sampleRate);
            Assert.Equal(0, payload.index);

            GardavexEQPayload back = DataConverter.ConvertToEqPayload(payload);
            // The band count comes back as a float, so it is compared with 2f.
            Assert.Equal(2f, back.getBandCount());
            Assert.Equal(new[] { 2, 1 }, back.getIirParams().ConvertAll(b => b.getBandType()));
            Assert.Equal(-3.5f, back.getIirParams()[0].getGainValue());
            Assert.Equal(125f, back.getIirParams()[1].getFrequency());
            Assert.Equal(2f, back.getIirParams()[1].getQValue());
        }

        /// <summary>
        /// 100 and 101 sit on either side of the cut-off: at 100 the converted settings lose the
        /// payload, at 101 they keep it, and id and status carry over in both cases.
        /// </summary>
        [Theory]
        [InlineData(100, false)]
        [InlineData(101, true)]
        public void OnlyAUserEqAbove100KeepsItsPayload(int categoryId, bool hasPayload)
        {
            var payload = DataConverter.ConvertToEqPayloadStruct(new List<GardavexEQPayload.EQIDParam> { Band(1, 1f, 50f, 1f) });
            var settings = new LibControl.EqSettings { categoryId = categoryId, status = 1, payload = new[] { payload } };

            GardavexEQSettings converted = DataConverter.ConvertToEqSettings(settings);

            Assert.Equal(categoryId, converted.getCategoryId());
            Assert.Equal(1, converted.getStatus());
            Assert.Equal(hasPayload, converted.getEqPayload() != null);
        }

        [Fact]
        public void GestureListHasTheFixedOrderLeftThenRight()
        {
            // Every action id is different, so a slot read from the wrong field or placed out of
            // order shows up in the action check.
            var settings = new LibControl.GestureSettings
            {
                single_tap_left_action = 1, double_tap_left_action = 2, long_press_left_action = 3,
                triple_tap_left_action = 5, dlong_left_action = 6, single_tap_right_action = 7,
                double_tap_right_action = 8, long_press_right_action = 10, triple_tap_right_action = 160,
                dlong_right_action = 208,
            };

            List<GardavexGestureInfo> list = DataConverter.ConvertToGestureInfoList(settings);

            Assert.Equal(new[] { GestureId.SINGLE_TAP_LEFT, GestureId.DOUBLE_TAP_LEFT, GestureId.LONG_PRESS_LEFT, GestureId.TRIPLE_TAP_LEFT, GestureId.DLONG_LEFT,
                                 GestureId.SINGLE_TAP_RIGHT, GestureId.DOUBLE_TAP_RIGHT, GestureId.LONG_PRESS_RIGHT, GestureId.TRIPLE_TAP_RIGHT, GestureId.DLONG_RIGHT },
                         list.ConvertAll(g => (GestureId)g.getGestureId()));
            Assert.Equal(new[] { 1, 2, 3, 5, 6, 7, 8, 10, 160, 208 }, list.ConvertAll(g => g.getActionId()));
        }

        [Fact]
        public void GestureSettingsIgnoreGroupIdsAndTakeTheLastEntry()
        {
            // DOUBLE_TAP_RIGHT appears twice, so the later 7 must win over 6. The ALL entry must
            // set no field, as the zero single-tap slots show. DLONG_LEFT is still written
            // although the side is RIGHT_ALL.
            var list = new List<GardavexGestureInfo>
            {
                new GardavexGestureInfo((int)GestureId.DOUBLE_TAP_RIGHT, 6),
                new GardavexGestureInfo((int)GestureId.ALL, 8),
                new GardavexGestureInfo((int)GestureId.DOUBLE_TAP_RIGHT, 7),
                new GardavexGestureInfo((int)GestureId.DLONG_LEFT, 10),
            };

            LibControl.GestureSettings settings = DataConverter.ConvertToGestureSettings(GardavexGestureInfo.SideId.RIGHT_ALL, list);

            // The test expects RIGHT_ALL to be stored in side_id as 0xFE.
            Assert.Equal(0xFE, settings.side_id);
            Assert.Equal(7, settings.double_tap_right_action);
            Assert.Equal(10, settings.dlong_left_action);
            Assert.Equal(0, settings.single_tap_left_action);
            Assert.Equal(0, settings.single_tap_right_action);
        }
    }
}
