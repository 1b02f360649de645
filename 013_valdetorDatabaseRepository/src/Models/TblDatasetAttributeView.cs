using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// A named calculation view on a dataset; ViewType decides how ViewSettings is read.
/// </summary>
public class TblDatasetAttributeView
{
    public Guid DatasetAttributeViewId { get; set; }

    public Guid DatasetId { get; set; }

    /// <summary>
    /// Together with DatasetId, DataViewName is meant to identify a single view.
    /// </summary>
    public DateTime DateCreated { get; set; }

    /// <summary>
    /// The Unique value for the view under the Dataset Description
    /// </summary>
    public string DataViewName { get; set; }

    /// <summary>
    /// Textual description of the view
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// The View Type as an integer Derived Attribute = 1 ,Process Attribute = 2, Engine Attribute = 3
    /// </summary>
    public int ViewType { get; set; }

    /// <summary>
    /// Json string of the Extended Data stored in the view, 
    /// Derived Attribute = 1 = {"CalculationDefinition":"\r\nusing System;\r\nusing System.Text.RegularExpressions;\r\nusing valdetor.Engine.Adapters;\r\nusing valdetor.Engine.Base;\r\nusing valdetor.CalculationFramework.Expression;\r\n\r\n\r\n\r\npublic class AddParentField : DerivedAttributeCommand {\r\n\r\n\t\t/// <summary>\r\n\t\t/// Refresh the Calculation\r\n\t\t/// </summary>\r\n\tpublic\r\n\t  override bool Refresh (BaseData data)\r\n\t  {\r\n\t\t data.DerivedAttributeExpression = \"\\\"this is a test \\\"\";\r\n\t\t data.DerivedAttributeName = \"test\";\r\n\t\t return base.Refresh (data);\r\n\t  }\r\n\r\n    protected override void Execute(BaseData data)\r\n    {\r\n    \r\n    }\r\n}\r\n","ExecutionResult":{"Status":0,"Message":null},"Success":false},
    /// Process Attribute = 2 = {"CalculationDefinition":"while (data.Adapters.DataInTable().GetNextRow())\r\n{\r\n    data.ProcessAttributes.AddAttribute(data.DatasetAttributeView.DataViewName, DateTime.Now.ToShortTimeString());\r\n}    ","ExecutionResult":{"Status":0,"Message":null},"Success":true}
    /// </summary>
    public string ViewSettings { get; set; }

    public DateTime? DateModified { get; set; }

    /// <summary>
    /// The User Id that created this task,
    /// System Generated User created Views can be set to NULL
    /// </summary>
    public Guid? CreatedBy { get; set; }

    public Guid? ModifiedBy { get; set; }

    public virtual TblDataset Dataset { get; set; }
}
