/*
 * Request naming a machine and a product; `required` forces callers to set both.
 */
namespace valdetor.Api.Dto
{
	public record LicenseInfoRequest
	{
		public required string MachineName { get; set; }

		public required string ProductName { get; set; }
	}
}
