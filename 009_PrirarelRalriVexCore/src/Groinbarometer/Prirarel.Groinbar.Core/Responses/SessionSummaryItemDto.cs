/*
 * Session summary list item that adds the program identifier to the shared base fields.
 */
using System;

namespace Prirarel.Groinbar.Core.DTO.Responses
{
    public class SessionSummaryItemDto :
        TrainingSessionSummaryItemDtoBase
    {
        public Guid ProgramId { get; set; }
    }
}
