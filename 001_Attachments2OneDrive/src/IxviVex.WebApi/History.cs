/*
 * Carries one history entry as plain properties: owner and creator ids, text, start and end times,
 * a type, and the records it links to. Nothing in the class keeps these values consistent with one
 * another.
 */
using System;
using System.Collections.Generic;

namespace IxviVex.WebApi
{
  // ============================================================================================
  // METADATA: HISTORY
  // ============================================================================================
  public class History
  {
    public string id { get; set; }
    public string manageUserID { get; set; }
    public string recordManagerID { get; set; }
    public string recordManager { get; set; }
    public string createUserID { get; set; }
    public bool? isPrivate { get; set; }
    public string details { get; set; }
    public string regarding { get; set; }
    /// <summary>
    /// Stored as text and not derived from startTime and endTime.
    /// </summary>
    public string duration { get; set; }
    public DateTime? startTime { get; set; }
    public DateTime? endTime { get; set; }
    public string outlookID { get; set; }
    /// <summary>
    /// Set independently of historyType below, with nothing keeping the two in step.
    /// </summary>
    public int? historyTypeID { get; set; }
    public HistoryTypeSummary historyType { get; set; }
    public DateTime? created { get; set; }
    public DateTime? edited { get; set; }
    /// <summary>
    /// The four link lists are not initialized, so each is null until assigned.
    /// </summary>
    public List<LinkedRecord> companies { get; set; }
    public List<LinkedRecord> contacts { get; set; }
    public List<LinkedRecord> groups { get; set; }
    public List<LinkedRecord> opportunities { get; set; }
    public Attachment attachment { get; set; }

  }
}
