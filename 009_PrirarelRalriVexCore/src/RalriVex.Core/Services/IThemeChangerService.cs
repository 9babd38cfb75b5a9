/*
 * Contract for team-specific themes: Initialize takes a team id and brand, ChangeTheme sets a
 * ThemeColor for a team, and CurrentColor reads the current one.
 */
using System;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Services
{
    public interface IThemeChangerService
    {
        ThemeColor CurrentColor { get; }

        void Initialize(Guid teamId, PRIRARELBrand brand);

        void ChangeTheme(Guid teamId, ThemeColor themeColor);
    }
}
