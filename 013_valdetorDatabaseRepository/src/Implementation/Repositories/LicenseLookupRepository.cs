using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Reads and writes the licence-lookup table, <c>tbl_license_lookup</c>: licence id,
    /// licence key, customer email, licence expiry, last check, trial flag and product.
    /// </summary>
    public class LicenseLookupRepository : Repository<LicenseLookupRepository>
    {
        /// <inheritdoc />
        public LicenseLookupRepository( ValdetorContext context )
            : base( context )
        {
        }

        /// <summary>
        /// Inserts the row, throwing if one with that licence id already exists.
        /// </summary>
        /// <param name="entity">The licence lookup to insert.</param>
        /// <returns>The licence id of the new row.</returns>
        public string Add( TblLicenseLookup entity )
        {
            ArgumentNullException.ThrowIfNull( entity, nameof( entity ) );
            ArgumentException.ThrowIfNullOrEmpty( entity.LicenseId, nameof( entity.LicenseId ) );

            // Add only attaches the entity; the duplicate licence id surfaces from SaveChanges as
            // the database rejects the insert, not from this line.
            Context.TblLicenseLookups.Add( entity );
            Context.SaveChanges();

            // The id is the caller's own value, since it was required non-empty above and nothing
            // here generates one.
            return entity.LicenseId;
        }

        /// <summary>
        /// Replaces every field of the row with the given licence id, apart from the id itself.
        /// </summary>
        /// <param name="entity">The licence lookup to replace the existing row with.</param>
        public void Update( TblLicenseLookup entity )
        {
            ArgumentNullException.ThrowIfNull( entity, nameof( entity ) );
            ArgumentException.ThrowIfNullOrEmpty( entity.LicenseId, nameof( entity.LicenseId ) );

            // Find checks the context's tracked entities before querying, so a row already loaded
            // in this context is reused rather than read again.
            TblLicenseLookup existing = Context.TblLicenseLookups.Find( entity.LicenseId );
            if ( existing == null )
            {
                throw new Exception( $"Couldn't find '{nameof( TblLicenseLookup )}' entity with id '{entity.LicenseId}'" );
            }

            // Every field is copied across, so a null or default on the incoming entity overwrites
            // the stored value rather than leaving it alone.
            existing.LicenseKey = entity.LicenseKey;
            existing.CustomerEmail = entity.CustomerEmail;
            existing.LicenseExpiry = entity.LicenseExpiry;
            existing.LicenseLastCheck = entity.LicenseLastCheck;
            existing.IsTrial = entity.IsTrial;
            existing.ProductId = entity.ProductId;
            existing.ProductName = entity.ProductName;

            Context.TblLicenseLookups.Update( existing );
            Context.SaveChanges();
        }

        /// <summary>
        /// Inserts the row, or updates the one already there, without the caller knowing in
        /// advance which.
        /// </summary>
        /// <remarks>
        /// The match is on the licence id OR the licence key, not on the id alone.
        /// </remarks>
        /// <param name="entity">The licence lookup to insert or update.</param>
        /// <returns>The licence id of the written row.</returns>
        public string CreateOrUpdate( TblLicenseLookup entity )
        {
            ArgumentNullException.ThrowIfNull( entity, nameof( entity ) );
            ArgumentException.ThrowIfNullOrEmpty( entity.LicenseId, nameof( entity.LicenseId ) );

            // Matching on id OR key means a row with a different id but the same key is updated in
            // place and keeps its old licence id. If the key matches one row and the id another,
            // both rows are updated, and the key is written onto the id-matched row.
            Context.Database.ExecuteSqlRaw(
                @"MERGE tbl_license_lookup AS target
                  USING (SELECT @license_id AS license_id, @license_key AS license_key, @customer_email AS customer_email, @license_expiry AS license_expiry, @license_last_check AS license_last_check, @is_trial AS is_trial, @product_id AS product_id, @product_name AS product_name) AS source
                  ON target.license_id = source.license_id OR target.license_key = source.license_key
                  WHEN MATCHED THEN
                      UPDATE SET license_key = source.license_key, customer_email = source.customer_email, license_expiry = source.license_expiry, license_last_check = source.license_last_check, is_trial = source.is_trial, product_id = source.product_id, product_name = source.product_name
                  WHEN NOT MATCHED THEN
                      INSERT (license_id, license_key, customer_email, license_expiry, license_last_check, is_trial, product_id, product_name)
                      VALUES (source.license_id, source.license_key, source.customer_email, source.license_expiry, source.license_last_check, source.is_trial, source.product_id, source.product_name);",
                Parameter( "@license_id", System.Data.SqlDbType.NVarChar, entity.LicenseId ),
                Parameter( "@license_key", System.Data.SqlDbType.NVarChar, entity.LicenseKey ),
                Parameter( "@customer_email", System.Data.SqlDbType.NVarChar, entity.CustomerEmail ),
                Parameter( "@license_expiry", System.Data.SqlDbType.DateTime, entity.LicenseExpiry ),
                Parameter( "@license_last_check", System.Data.SqlDbType.DateTime, entity.LicenseLastCheck ),
                Parameter( "@is_trial", System.Data.SqlDbType.Bit, entity.IsTrial ),
                Parameter( "@product_id", System.Data.SqlDbType.BigInt, entity.ProductId ),
                Parameter( "@product_name", System.Data.SqlDbType.NVarChar, entity.ProductName ) );

            // This returns the requested id even when the MERGE updated a row under a different id
            // through the key match, so it need not be the id of the row written.
            return entity.LicenseId;
        }

        /// <summary>
        /// An explicitly typed parameter; a null value is sent as <c>DBNull</c>.
        /// </summary>
        private static SqlParameter Parameter( string name, System.Data.SqlDbType type, object value )
        {
            // SqlParameter treats a CLR null Value as no value supplied rather than SQL NULL,
            // which is why null becomes DBNull here.
            return new SqlParameter( name, type ) { Value = value ?? DBNull.Value };
        }

        /// <summary>
        /// Reads the row for a licence key.
        /// </summary>
        /// <param name="licenseKey">The licence key to look up.</param>
        /// <returns>The lookup row, or <c>null</c> when no row carries that key.</returns>
        public TblLicenseLookup Find( string licenseKey )
        {
            ArgumentException.ThrowIfNullOrEmpty( licenseKey, nameof( licenseKey ) );

            // Keys are not proved unique here; when several rows share a key, the row returned is
            // whichever the database yields first.
            return Context.TblLicenseLookups.FirstOrDefault( _ => _.LicenseKey == licenseKey );
        }

        /// <summary>
        /// Lists every lookup row that names no product, ordered by licence id.
        /// </summary>
        /// <returns>Every product-less lookup row.</returns>
        public List<TblLicenseLookup> ListWithoutProduct()
        {
            // The rows are read without tracking, so changing them has no effect until they are
            // attached or passed to Update.
            return Context.TblLicenseLookups.AsNoTracking().Where( _ => _.ProductId == null ).OrderBy( _ => _.LicenseId ).ToList();
        }

        /// <summary>
        /// Counts the lookup rows that name no product.
        /// </summary>
        /// <returns>The row count.</returns>
        public int CountWithoutProduct()
        {
            return Context.TblLicenseLookups.Count( _ => _.ProductId == null );
        }

        /// <summary>
        /// Removes the licence-lookup row for a key.
        /// </summary>
        /// <param name="licenseKey">The licence key whose row should be deleted.</param>
        public void Delete( string licenseKey )
        {
            ArgumentException.ThrowIfNullOrEmpty( licenseKey, nameof( licenseKey ) );

            // Only the first row with this key is removed; any other rows sharing the key stay.
            TblLicenseLookup lookup = Context.TblLicenseLookups.FirstOrDefault( _ => _.LicenseKey == licenseKey );

            if ( lookup == null )
            {
                // Nothing to remove — treated as success so the caller can treat this as idempotent.
                return;
            }

            Context.TblLicenseLookups.Remove( lookup );
            Context.SaveChanges();
        }
    }
}
