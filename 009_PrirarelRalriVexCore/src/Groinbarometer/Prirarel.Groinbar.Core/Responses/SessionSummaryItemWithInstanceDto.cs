/*
 * Session summary item that identifies the program instance by a string rather than a Guid.
 */
namespace Prirarel.Groinbar.Core.DTO.Responses
{
    public class SessionSummaryItemWithInstanceDto :
        TrainingSessionSummaryItemDtoBase
    {
        public string ProgramInstanceId { get; set; }
    }
}
