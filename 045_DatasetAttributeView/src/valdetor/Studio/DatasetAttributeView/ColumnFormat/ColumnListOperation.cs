/*
 * Internal enum with two values, Add and Delete, for column list operations.
 */
namespace valdetor.Studio.DatasetAttributeView.ColumnFormat;

enum ColumnListOperation
{
    Add,
    Delete
}
