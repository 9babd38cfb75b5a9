/*
 * Checks mapping and parsing rules of the cloud and GroinBar DTO libraries without any service.
 * These are sport values past the known range, the permission set's string form, legacy paddle
 * names, and the ids of the default test positions.
 */
using System.Linq;
using Prirarel.Cloud.Athlete.Core.DTO.V2021Q3.Mapper;
using Prirarel.Cloud.Core.Models;
using Prirarel.Cloud.Permissions.Core.DTO.DomainModels;
using Prirarel.Cloud.Team.Core.DTO.V2021Q3;
using Prirarel.Groinbar.Core.DTO.Defaults;
using Prirarel.Groinbar.Core.DTO.V2020Q2;
using Prirarel.Groinbar.Core.DTO.V2020Q2.Converters;
using Xunit;
using AthleteSport = Prirarel.Cloud.Athlete.Core.DTO.V2019Q2.Sport;
using TeamSport = Prirarel.Cloud.Team.Core.DTO.V2021Q3.Sport;

namespace Prirarel.RalriVex.Tests
{
    public class DtoRulesTests
    {
        [Fact]
        public void Sports_past_the_last_public_value_map_to_unknown()
        {
            // 52 maps to itself and 53 to Unknown, so 52 is the last value kept. As a plain int,
            // 53 maps to 999 instead.
            Assert.Equal((AthleteSport)52, ((AthleteSport)52).SportMapper());
            Assert.Equal(AthleteSport.Unknown, ((AthleteSport)53).SportMapper());
            Assert.Equal(999, 53.SportMapper());
            Assert.Equal(TeamSport.Unknown, ((TeamSport)53).MapToV2019Q2Sport());
            Assert.Equal(52, 52.MapToV2019Q2SportAsInt());
        }

        [Fact]
        public void Permission_string_shows_each_area_as_its_access_letters()
        {
            // Areas not passed to the constructor take a default that shows as RWD. Profile R
            // shows as R-- and user N as ---.
            var set = new PermissionSet(profile: PermissionSet.R, user: PermissionSet.N);

            Assert.Equal(PermissionSet.Rw | UserAccessType.Delete, set.TestPermission);
            Assert.Equal("R-- RWD RWD RWD RWD --- RWD ", set.ToString());
        }

        [Theory]
        [InlineData("XL", PaddlePosition.XLarge, true)]
        [InlineData("XX-Large", PaddlePosition.XXLarge, true)]
        [InlineData("Q", PaddlePosition.NA, false)]
        public void Legacy_paddle_names_parse_to_positions(string input, PaddlePosition expected, bool parsed)
        {
            // An unknown name returns false and leaves the position at NA.
            Assert.Equal(parsed, LegacyPaddlePosition.TryParse(input, out var position));
            Assert.Equal(expected, position);
        }

        [Fact]
        public void Default_test_positions_are_unique_and_every_test_type_uses_them()
        {
            var ids = TestPositions.DefaultTestPositions.Select(p => p.Id).ToList();

            // The ids must be distinct, every lookup must point at a listed id, and every test
            // type's positions must carry that type's id.
            Assert.Equal(ids.Count, ids.Distinct().Count());
            Assert.All(TestPositions.DefaultTestPositionLookups.Values, id => Assert.Contains(id, ids));
            Assert.All(TestTypes.AllTestTypes, t => Assert.All(t.Positions, p => Assert.Equal(t.Id, p.TestTypeId)));
        }
    }
}
