/*
 * Maps the current row of a data reader to an entity, one method per entity; the services pass
 * these methods as the read callback to ServiceBase.Fill, which calls one of them for each row
 * while the reader is open. Columns that must be set are cast directly, so a DBNull or a value of
 * another type throws InvalidCastException, while nullable text and time columns use 'as' and come
 * back null. Enum columns are read as int and then cast, matching ServiceBase.Command, which
 * writes enums as Int32.
 */
using System;
using System.Data;
using MelraDex.Core.Data.Entities;
using MelraDex.Core.Data.Entities.Parameters;
using MelraDex.Core.Data.Entities.Products;

namespace MelraDex.Core.Data.Transform
{
    /// <summary>
    /// Turns a data row into an entity, reading the columns that Sql/schema.sql names.
    /// </summary>
    public static class RowReader
    {
        public static Site ToSite(IDataRecord row)
        {
            return new Site { Id = (int)row["id"], Name = (string)row["name"], ApiAlias = (string)row["api_alias"] };
        }

        public static SiteAccess ToSiteAccess(IDataRecord row)
        {
            return new SiteAccess
            {
                Id = (int)row["id"],
                Token = (string)row["token"],
                AccessType = (int)row["access_type"],
                Enabled = (bool)row["enabled"]
            };
        }

        public static Country ToCountry(IDataRecord row)
        {
            return new Country
            {
                IsoCode = (string)row["iso_code"],
                Flag1 = (bool)row["flag1"],
                Flag2 = (bool)row["flag2"],
                Flag3 = (bool)row["flag3"],
                Flag4 = (bool)row["flag4"]
            };
        }

        public static Vendor ToVendor(IDataRecord row)
        {
            // InternalName is the one column here read with 'as', so it alone may be null.
            return new Vendor
            {
                Id = (int)row["id"],
                SiteId = (int)row["site_id"],
                Name = (string)row["name"],
                InternalName = row["internal_name"] as string
            };
        }

        public static VendorParameter ToVendorParameter(IDataRecord row)
        {
            // The int-to-enum cast does not check the value, so any stored integer passes, even
            // one with no named ParameterType; ParameterValue is null when the column is.
            return new VendorParameter
            {
                Id = (int)row["id"],
                VendorId = (int)row["vendor_id"],
                ParameterType = (ParameterType)(int)row["parameter_type"],
                ParameterValue = row["parameter_value"] as string,
                Enabled = (bool)row["enabled"],
                Modified = (DateTime)row["modified"]
            };
        }

        public static RapidJob ToRapidJob(IDataRecord row)
        {
            // job_order fills Order. The file name, emails, rule file and both messages come back
            // null on DBNull, while the flags and the two times must be present.
            return new RapidJob
            {
                Id = (int)row["id"],
                SiteId = (int)row["site_id"],
                VendorId = (int)row["vendor_id"],
                Status = (RapidStatus)(int)row["status"],
                State = (RapidState)(int)row["state"],
                DataFileName = row["data_file_name"] as string,
                Emails = row["emails"] as string,
                Order = (int)row["job_order"],
                RuleFile = row["rule_file"] as string,
                Enabled = (bool)row["enabled"],
                IsError = (bool)row["is_error"],
                ErrorMessage = row["error_message"] as string,
                IsWarning = (bool)row["is_warning"],
                WarningMessage = row["warning_message"] as string,
                Created = (DateTime)row["created"],
                Modified = (DateTime)row["modified"]
            };
        }

        public static RapidTask ToRapidTask(IDataRecord row)
        {
            // 'as DateTime?' turns a DBNull start or end time into null instead of throwing.
            return new RapidTask
            {
                Id = (int)row["id"],
                RapidJobId = (int)row["rapid_job_id"],
                TaskType = (RapidTaskType)(int)row["task_type"],
                Status = (RapidStatus)(int)row["status"],
                Enabled = (bool)row["enabled"],
                StartTime = row["start_time"] as DateTime?,
                EndTime = row["end_time"] as DateTime?,
                IsError = (bool)row["is_error"],
                ErrorMessage = row["error_message"] as string,
                ReportPath = row["report_path"] as string
            };
        }

        public static RapidTaskInformation ToRapidTaskInformation(IDataRecord row)
        {
            // The task part comes from ToRapidTask on the same row, so the row must carry the
            // rapid_tasks columns and all eight count columns; a null count throws.
            return new RapidTaskInformation
            {
                RapidTask = ToRapidTask(row),
                InsertedRecords = (int)row["inserted_records"],
                UpdatedRecords = (int)row["updated_records"],
                DeletedRecords = (int)row["deleted_records"],
                ErrorRecords = (int)row["error_records"],
                UnchangedProductCount = (int)row["unchanged_product_count"],
                ReEnabledProductCount = (int)row["re_enabled_product_count"],
                IgnoredInRapidProductCount = (int)row["ignored_in_rapid_product_count"],
                IgnoredSearchOptionProductCount = (int)row["ignored_search_option_product_count"]
            };
        }
    }
}
