/*
 * Carries one identifier's audit record within a team: when it was created and last updated, in
 * UTC, and by whom, all as plain settable properties.
 */
using System;

namespace Prirarel.Cloud.Permissions.Core.DTO.V2020Q3;

public class IdentifierLastChangedDto
{
    public Guid TeamId { get; set; }

    public string Identifier { get; set; } = default!;

    public DateTime CreationDateUtc { get; set; }

    public string? CreatedBy { get; set; }

    public DateTime UpdatedDateUtc { get; set; }

    public string? UpdatedBy { get; set; }

    public string? CreatedById { get; set; }

    public string? UpdatedById { get; set; }
}
