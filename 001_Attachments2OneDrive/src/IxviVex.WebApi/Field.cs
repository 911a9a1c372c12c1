/*
 * Holds the description of one field as plain get/set properties with no logic of its own. Every
 * number, flag and date is a nullable type, so a value that was never set stays null rather than
 * reading as zero or false.
 */
using System;

namespace IxviVex.WebApi
{
  // ============================================================================================
  // METADATA: FIELD
  // ============================================================================================
  public class Field
  {
    public string id { get; set; }
    public string name { get; set; }
    public string columnName { get; set; }
    public string recordType { get; set; }
    public string aliasName { get; set; }
    public string displayName { get; set; }
    public string tableName { get; set; }
    public string type { get; set; }
    /// <summary>
    /// Length and scale stay null until assigned, so null and 0 are different states.
    /// </summary>
    public int? length { get; set; }
    public int? scale { get; set; }
    public string defaultValue { get; set; }
    public string fieldFormat { get; set; }
    public bool? isAllowBlank { get; set; }
    public bool? isCustom { get; set; }
    public bool? isDefineField { get; set; }
    public bool? isDisplayed { get; set; }
    public bool? isNullable { get; set; }
    public bool? isPrimary { get; set; }
    public bool? isProtected { get; set; }
    public bool? isReadOnly { get; set; }
    public bool? isTracked { get; set; }
    public bool? isVirtual { get; set; }
    public DateTime? createDate { get; set; }
    public string changeEvent { get; set; }
    public string enterEvent { get; set; }
    public string leaveEvent { get; set; }
    /// <summary>
    /// Starts as null; it only holds a pick list once one is assigned.
    /// </summary>
    public FieldPickList picklist { get; set; }
  }
}
