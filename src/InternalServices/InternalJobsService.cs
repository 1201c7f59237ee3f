/*
 * Manages the lifecycle of vendor data jobs: creating, editing, listing, cancelling and cleaning
 * up stored RapidJob records, and issuing short-lived S3 links for data uploads and report
 * downloads. Calls pass through to RapidJobService, ProductService, SiteService and
 * InternalTasksService, and job entities are mapped into JobModel views along the way. The listing
 * methods share one pattern: fetch jobs, load their vendors and sites in bulk, then build one
 * model per job. CleanUpJob decides which report tasks are still needed from the record counts of
 * earlier tasks, then queues a CleanUp task and moves the job into the CleanUp state.
 */
using System;
using System.Net.Http;
using System.Linq;
using MelraDex.InternalApi.DTO;
using MelraDex.InternalApi.DTO.Constants;
using MelraDex.Core.Data.Entities;
using MelraDex.Core.Services;
using MelraDex.Core.Data.Transform;
using MelraDex.Core.Data.Entities.Parameters;
using MelraDex.Core.Helpers;
using System.Collections.Generic;
using MelraDex.InternalApi.Extensions;
using Amazon.S3;
using System.Configuration;
using Amazon.S3.Model;
using MelraDex.Core.Data.Entities.Products;
using MelraDex.Core.Services.Transform;
using System.Threading.Tasks;
using System.Text;
using MelraDex.Core.Data.Dto.RapidApi;

namespace MelraDex.InternalApi.InternalServices
{
    public class InternalJobsService
    {
        /// <summary>
        /// Every date shown on a job model (created, modified, start and end) is formatted with
        /// this one pattern, so all listings display times the same way.
        /// </summary>
        const string DateTimeFormat = ApplicationConstants.CompletedTabDateTimeFormat;

        readonly RapidJobService _rapidJobService;
        readonly ProductService _productService;
        readonly SiteService _siteService;
        readonly InternalTasksService _internalTaskService;
        /// <summary>
        /// Built once in the constructor for the configured region, and used by both presigned URL
        /// methods.
        /// </summary>
        IAmazonS3 s3Client;


        /// <summary>
        /// The services come from ServiceFactory, but the task service is created directly. The S3
        /// client's region is read from the AWSS3Region app setting as a system name such as
        /// "us-east-1" and resolved to an endpoint.
        /// </summary>
        public InternalJobsService()
        {
            _rapidJobService = ServiceFactory.CreateService<RapidJobService>();
            _productService = ServiceFactory.CreateService<ProductService>();
            _siteService = ServiceFactory.CreateService<SiteService>();
            _internalTaskService = new InternalTasksService();
            string regionS3 = ConfigurationManager.AppSettings["AWSS3Region"];
            var bucketRegion = Amazon.RegionEndpoint.GetBySystemName(regionS3);
            s3Client = new AmazonS3Client(bucketRegion);
        }

        public JobModel AddJob(JobModel job)
        {
            // The new job goes after the current highest order, so a maximum of 7 gives the new
            // job order 8.
            job.Order = _rapidJobService.GetRapidJobMaxOrder() + 1;
            var ruleFile = _productService.GetVendorParameter(job.VendorId, ParameterType.RapidRuleFile);
            // A job cannot be created without the vendor's rule file, because its text is copied
            // into the job. A parameter that is missing and a parameter whose value is null are
            // both rejected here.
            if (ruleFile?.ParameterValue == null)
            {
                throw new NullReferenceException("No Rule File Found for Vendor");
            }
            // Every new job starts Scheduled, Pending and enabled, with an empty data file name,
            // which is filled in later through UpdateJob.
            var rapidJob = new RapidJob
            {
                SiteId = job.SiteId,
                VendorId = job.VendorId,
                Status = RapidStatus.Scheduled,
                State = RapidState.Pending,
                DataFileName = "",
                Emails = job.Emails,
                Order = job.Order,
                RuleFile = ruleFile.ParameterValue,
                Enabled = true
            };
            _rapidJobService.AddNewRapidJobWithTask(rapidJob);
            // Id, Status and State are read back from the entity after the save call, so the
            // caller receives the values that were stored.
            job.Id = rapidJob.Id;
            job.Status = rapidJob.Status;
            job.State = rapidJob.State;
            return job;
        }

        /// <summary>
        /// Overwrites the editable fields of a stored job with the model's values. The vendor's
        /// current rule file text is copied in again, so later rule file uploads reach this job on
        /// its next edit.
        /// </summary>
        public void UpdateJob(JobModel job)
        {
            var rapidJob = _rapidJobService.GetRapidJob(job.Id);
            var ruleFile = _productService.GetVendorParameter(job.VendorId, ParameterType.RapidRuleFile);
            if (rapidJob == null)
            {
                throw new NullReferenceException("No job with given job ID");
            }
            rapidJob.Status = job.Status;
            // The model's full path, not its short DataFileName, is what gets stored.
            rapidJob.DataFileName = job.DataFilePath;
            rapidJob.Emails = job.Emails;
            rapidJob.State = job.State;
            rapidJob.IsError = job.IsError;
            rapidJob.ErrorMessage = job.ErrorMessage;
            rapidJob.IsWarning = job.IsWarning;
            rapidJob.WarningMessage = job.WarningMessage;
            rapidJob.RuleFile = ruleFile.ParameterValue;
            _rapidJobService.SaveRapidJob(rapidJob);
        }

        /// <summary>
        /// Each job gets its tasks through a separate call, so a list of N jobs costs N task
        /// lookups after the single vendor and site fetches.
        /// </summary>
        public IEnumerable<JobModel> GetReportJobsAndTask()
        {
            var jobs = _rapidJobService.GetReportRapidJobs();
            // Vendors are fetched once for all the job vendor ids joined into a comma separated
            // string, rather than once per job.
            var commaSeparatedVendorIds = jobs.GetCommaSeparatedString(x => x.VendorId);
            var vendors = _productService.GetVendors(commaSeparatedVendorIds);
            var sites = _siteService.GetSitesDictionary();
            var jobModels = new List<JobModel>();
            foreach (var job in jobs)
            {
                JobModel jobModel = GetJobModelFromRapidJob(job);
                // The vendor and site lookups assume that each job's vendor and site are present
                // in the collections fetched above.
                jobModel.VendorName = GetVendorNameAndInternalName(vendors[job.VendorId]);
                jobModel.SiteName = sites[job.SiteId].Name;
                jobModel.Tasks = _internalTaskService.GetTasksByJobId(job.Id);
                jobModels.Add(jobModel);
            }
            return jobModels;
        }

        /// <summary>
        /// The start and end indexes and the optional filters are passed straight to the query.
        /// TotalCount comes from the query result rather than from the page, so the caller can page
        /// through every match.
        /// </summary>
        public CollectionModel<JobModel> GetCompletedJobs(int startIndex, int endIndex, int? siteId, int? vendorId, DateTime? fromDate, DateTime? toDate)
        {
            var jobs = _rapidJobService.GetCompletedRapidJobs(startIndex, endIndex, siteId, vendorId, fromDate, toDate);
            string commaSeparatedVendorIds = jobs.GetCommaSeparatedString(x => x.VendorId);
            var vendors = _productService.GetVendors(commaSeparatedVendorIds);
            var sites = _siteService.GetSitesDictionary();
            var jobModels = new CollectionModel<JobModel>();
            foreach (var job in jobs)
            {
                JobModel jobModel = GetJobModelFromRapidJob(job);
                jobModel.VendorName = GetVendorNameAndInternalName(vendors[job.VendorId]);
                jobModel.SiteName = sites[job.SiteId].Name;
                jobModels.Data.Add(jobModel);
                // This runs after the model is added, which works because the list holds the same
                // object that UpdateAllTimes then fills with its start time, end time and
                // duration.
                UpdateAllTimes(jobModel);
            }
            jobModels.TotalCount = jobs.TotalCount;
            return jobModels;
        }


        /// <summary>
        /// Differs from the cleanup listing only in also setting ModifiedTime on each model.
        /// </summary>
        public IEnumerable<JobModel> GetProductionPushJobsandTasks()
        {
            var jobs = _rapidJobService.GetProductionPushRapidJobs();
            var commaSeparatedVendorIds = jobs.GetCommaSeparatedString(x => x.VendorId);
            var vendors = _productService.GetVendors(commaSeparatedVendorIds);
            var sites = _siteService.GetSitesDictionary();
            var jobModels = new List<JobModel>();
            foreach (var job in jobs)
            {
                JobModel jobModel = GetJobModelFromRapidJob(job);
                jobModel.VendorName = GetVendorNameAndInternalName(vendors[job.VendorId]);
                jobModel.SiteName = sites[job.SiteId].Name;
                jobModel.Tasks = _internalTaskService.GetTasksAndCountsByJobId(job.Id);
                jobModel.ModifiedTime = job.Modified.GetDateTimeString(DateTimeFormat);
                jobModels.Add(jobModel);
            }
            return jobModels;
        }

        /// <summary>
        /// Uses the task lookup that includes counts, like the production push listing.
        /// </summary>
        public IEnumerable<JobModel> GetCleanUpJobsAndTasks()
        {
            var jobs = _rapidJobService.GetCleanUpRapidJobs();
            var commaSeparatedVendorIds = jobs.GetCommaSeparatedString(x => x.VendorId);
            var vendors = _productService.GetVendors(commaSeparatedVendorIds);
            var sites = _siteService.GetSitesDictionary();
            var jobModels = new List<JobModel>();
            foreach (var job in jobs)
            {
                JobModel jobModel = GetJobModelFromRapidJob(job);
                jobModel.VendorName = GetVendorNameAndInternalName(vendors[job.VendorId]);
                jobModel.SiteName = sites[job.SiteId].Name;
                jobModel.Tasks = _internalTaskService.GetTasksAndCountsByJobId(job.Id);
                jobModels.Add(jobModel);
            }
            return jobModels;
        }

        /// <summary>
        /// Appends the internal name in parentheses only when it has a value, so "North" with "N1"
        /// becomes "North (N1)", while "North" with no internal name stays "North".
        /// </summary>
        string GetVendorNameAndInternalName(Vendor vendor)
        {
            var name = vendor.Name;
            name += string.IsNullOrEmpty(vendor.InternalName) ? "" : " (" + vendor.InternalName + ")";
            return name;
        }

        JobModel GetJobModelFromRapidJob(RapidJob job)
        {
            // Keeps only the part after the last slash, so "42/Data/feed.csv" gives "feed.csv". An
            // empty path gives an empty name, because splitting "" yields one empty element.
            var dataName = job.DataFileName.Split('/').Last();
            return new JobModel()
            {
                Id = job.Id,
                SiteId = job.SiteId,
                VendorId = job.VendorId,
                Status = job.Status,
                State = job.State,
                DataFilePath = job.DataFileName,
                DataFileName = dataName,
                Order = job.Order,
                Emails = job.Emails,
                ErrorMessage = job.ErrorMessage,
                IsError = job.IsError,
                IsWarning = job.IsWarning,
                WarningMessage = job.WarningMessage,
                CreatedOn = job.Created.GetDateTimeString(DateTimeFormat)
            };
        }

        /// <summary>
        /// Only completed tasks count. DataModal sets the displayed start, CleanUp sets the
        /// displayed end, and the three data tasks only add to the total. If several tasks of one
        /// type complete, the last one in the list sets the time.
        /// </summary>
        void UpdateAllTimes(JobModel job)
        {
            var tasks = _rapidJobService.GetRapidTasksByRapidJobId(job.Id);
            TimeSpan totalTime = new TimeSpan();
            foreach (var task in tasks)
            {
                if (task.Status != RapidStatus.Completed)
                {
                    continue;
                }
                switch (task.TaskType)
                {
                    case RapidTaskType.RecordUpdate:
                    case RapidTaskType.DataImport:
                    case RapidTaskType.DataExport:
                        // Subtracting two nullable times gives null when either time is missing,
                        // so such a task adds zero instead of failing.
                        totalTime += (task.EndTime - task.StartTime) ?? TimeSpan.Zero;
                        break;
                    case RapidTaskType.DataModal:
                        job.StartTime = task.StartTime.GetDateTimeString(DateTimeFormat);
                        totalTime += (task.EndTime - task.StartTime) ?? TimeSpan.Zero;
                        break;
                    case RapidTaskType.CleanUp:
                        job.EndTime = task.EndTime.GetDateTimeString(DateTimeFormat);
                        totalTime += (task.EndTime - task.StartTime) ?? TimeSpan.Zero;
                        break;
                    default: break;
                }

            }
            // Whole days count as hours: 26 hours 5 minutes appears as "26H 5M".
            job.TotalDuration = $"{(int)totalTime.TotalHours}H {totalTime:%m}M";
        }


        public void UpdateStatus(int jobId, RapidStatus status)
        {
            _rapidJobService.UpdateJobStatus(jobId, status);
        }

        /// <summary>
        /// The job is saved as cancelled before its tasks are updated. Completed tasks keep their
        /// status, while every other task, including ones already cancelled, is set to Cancelled.
        /// </summary>
        public void CancelJobAndTasks(int jobId)
        {
            var job = _rapidJobService.GetRapidJob(jobId);
            if (job == null)
            {
                throw new NullReferenceException("No job with given job ID");
            }
            job.Status = RapidStatus.Cancelled;
            job.State = RapidState.Cancelled;
            _rapidJobService.SaveRapidJob(job);

            var tasks = _rapidJobService.GetRapidTasksByRapidJobId(jobId);
            foreach (var task in tasks)
            {
                if (task.Status != RapidStatus.Completed)
                {
                    _rapidJobService.UpdateTaskStatus(task.Id, RapidStatus.Cancelled);
                }
            }
        }

        public bool UnscheduleJobAndTasks(int jobId)
        {
            return _rapidJobService.UnscheduleJobAndTasks(jobId);
        }

        /// <summary>
        /// Works out which report tasks still have to be produced, queues them and a CleanUp task,
        /// and moves the job to the CleanUp state. A report is queued only when it does not exist
        /// yet and its source count is above zero.
        /// </summary>
        public void CleanUpJob(int jobId)
        {
            var job = _rapidJobService.GetRapidJob(jobId);
            if (job == null)
            {
                throw new NullReferenceException("No job with given job ID");
            }

            var tasks = _rapidJobService.GetRapidTasksAndCountsByRapidJobId(jobId);
            // Converted to DTOs so the record counts of each task can be read while deciding which
            // reports are needed.
            var taskDtoList = Transformer.CompositeEntityListToDtoList(tasks);
            var requiredReportTaskTypes = new List<RapidTaskType>();
            var errorCountChange = 0;
            // SummaryReport and GapReport appear here, but only GapReport has a case in the switch
            // below. SummaryReport falls to the default case and is handled afterwards from the
            // error count.
            var requiredTasks = new List<RapidTaskType>()
            {
                RapidTaskType.DeletedReport,
                RapidTaskType.InsertedReport,
                RapidTaskType.UpdatedReport,
                RapidTaskType.ErrorReport,
                RapidTaskType.InStockReport,
                RapidTaskType.GapReport,
                RapidTaskType.RecordUpdateReport,
                RapidTaskType.SummaryReport,
                RapidTaskType.ReEnabledReport,
                RapidTaskType.ExcludedSearchOptionReport,
                RapidTaskType.ExcludedInRapidReport,
            };

            // First throws InvalidOperationException when the job has no DataModal task, so
            // cleanup requires one to exist.
            var dataModalTask = taskDtoList.First(x => x.TaskType == RapidTaskType.DataModal);
            foreach (var reportTaskType in requiredTasks)
            {
                var taskExists = taskDtoList.Any(x => x.TaskType == reportTaskType);
                if (!taskExists)
                {
                    switch (reportTaskType)
                    {
                        case RapidTaskType.DeletedReport:
                            AddRequiredReportTaskType(dataModalTask.DeletedRecords, requiredReportTaskTypes, reportTaskType);
                            break;
                        case RapidTaskType.UpdatedReport:
                            AddRequiredReportTaskType(dataModalTask.UpdatedRecords, requiredReportTaskTypes, reportTaskType);
                            break;
                        case RapidTaskType.InsertedReport:
                            AddRequiredReportTaskType(dataModalTask.InsertedRecords, requiredReportTaskTypes, reportTaskType);
                            break;
                        case RapidTaskType.ErrorReport:
                            AddRequiredReportTaskType(dataModalTask.ErrorRecords, requiredReportTaskTypes, reportTaskType);
                            break;
                        case RapidTaskType.ReEnabledReport:
                            AddRequiredReportTaskType(dataModalTask.ReEnabledProductCount, requiredReportTaskTypes, reportTaskType);
                            break;
                        case RapidTaskType.ExcludedSearchOptionReport:
                            AddRequiredReportTaskType(dataModalTask.IgnoredSearchOptionProductCount, requiredReportTaskTypes, reportTaskType);
                            break;
                        case RapidTaskType.ExcludedInRapidReport:
                            AddRequiredReportTaskType(dataModalTask.IgnoredInRapidProductCount, requiredReportTaskTypes, reportTaskType);
                            break;
                        case RapidTaskType.RecordUpdateReport:
                            // The next three reports depend on their own source task instead of
                            // DataModal. That task must exist, be completed and have a positive
                            // count, and when it qualifies its error records are added to
                            // errorCountChange.
                            var recordUpdateTask = taskDtoList.FirstOrDefault(x => x.TaskType == RapidTaskType.RecordUpdate);
                            if (recordUpdateTask != null && recordUpdateTask.Status == RapidStatus.Completed)
                            {
                                if (recordUpdateTask.UpdatedRecords > 0)
                                {
                                    errorCountChange += recordUpdateTask.ErrorRecords;
                                    AddRequiredReportTaskType(recordUpdateTask.UpdatedRecords, requiredReportTaskTypes, reportTaskType);
                                }
                            }
                            break;
                        case RapidTaskType.GapReport:
                            var dataImportTask = taskDtoList.FirstOrDefault(x => x.TaskType == RapidTaskType.DataImport);
                            if (dataImportTask != null && dataImportTask.Status == RapidStatus.Completed)
                            {
                                if (dataImportTask.InsertedRecords > 0)
                                {
                                    errorCountChange += dataImportTask.ErrorRecords;
                                    AddRequiredReportTaskType(dataImportTask.InsertedRecords, requiredReportTaskTypes, reportTaskType);
                                }
                            }
                            break;
                        case RapidTaskType.InStockReport:
                            var dataExportTask = taskDtoList.FirstOrDefault(x => x.TaskType == RapidTaskType.DataExport);
                            if (dataExportTask != null && dataExportTask.Status == RapidStatus.Completed)
                            {
                                if (dataExportTask.DeletedRecords > 0)
                                {
                                    errorCountChange += dataExportTask.ErrorRecords;
                                    AddRequiredReportTaskType(dataExportTask.DeletedRecords, requiredReportTaskTypes, reportTaskType);
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            // Example: with no existing reports, DataModal showing 5 updated and 2 inserted, and a
            // completed DataImport with 3 inserted and 1 error, this queues UpdatedReport,
            // InsertedReport and GapReport and sets errorCountChange to 1. With no summary task
            // present, SummaryReport is queued as well.
            if (errorCountChange > 0)
            {
                var summaryTask = taskDtoList.FirstOrDefault(x => x.TaskType == RapidTaskType.SummaryReport);
                if (summaryTask != null)
                {
                    // An existing summary is rescheduled only when its recorded error count
                    // differs from the new total, so a matching summary is left unchanged.
                    if (summaryTask.ErrorRecords != errorCountChange)
                    {
                        summaryTask.Status = RapidStatus.Scheduled;
                        var summaryRapidTask = Transformer.DtoToCompositeEntity(summaryTask).RapidTask;
                        _rapidJobService.SaveRapidTask(summaryRapidTask);
                    }
                }
                else
                {
                    requiredReportTaskTypes.Add(RapidTaskType.SummaryReport);
                }
            }

            // New report tasks start Scheduled, while the CleanUp task below starts Pending.
            foreach (var reportTaskType in requiredReportTaskTypes)
            {
                var newReportTask = new RapidTask()
                {
                    RapidJobId = jobId,
                    Status = RapidStatus.Scheduled,
                    TaskType = reportTaskType,
                    Enabled = true
                };
                _rapidJobService.SaveRapidTask(newReportTask);
            }

            //clean up task
            var cleanUpTask = new RapidTask()
            {
                RapidJobId = jobId,
                Status = RapidStatus.Pending,
                TaskType = RapidTaskType.CleanUp,
                Enabled = true
            };
            // Each call saves a new CleanUp task, whether or not the job already has one.
            _rapidJobService.SaveRapidTask(cleanUpTask);

            job.State = RapidState.CleanUp;
            job.Status = RapidStatus.Pending;
            _rapidJobService.SaveRapidJob(job);
        }

        /// <summary>
        /// Counts of zero or less add nothing, so an empty source never produces a report task.
        /// </summary>
        static void AddRequiredReportTaskType(int count, List<RapidTaskType> requiredTasks, RapidTaskType taskType)
        {
            if (count > 0)
            {
                requiredTasks.Add(taskType);
            }
        }

        public void ChangePriority(int jobId, int priority)
        {
            _rapidJobService.ReorderRapidJob(jobId, priority);
        }

        public List<SiteModel> GetSites()
        {
            var sites = _siteService.GetSitesSorted();
            var sitesModel = new List<SiteModel>();
            foreach (var site in sites)
            {
                sitesModel.Add(new SiteModel
                {
                    Id = site.Id,
                    Name = site.Name
                });
            }
            return sitesModel;
        }

        /// <summary>
        /// The empty string is passed as the second argument to the vendor query, and the names are
        /// given the same internal name suffix as in the job listings.
        /// </summary>
        public List<VendorModel> GetVendors(int siteId)
        {
            var vendors = _productService.GetVendorsBySiteId(siteId, "");
            var vendorsModel = new List<VendorModel>();
            foreach (var vendor in vendors)
            {
                vendorsModel.Add(new VendorModel
                {
                    Id = vendor.Id,
                    Name = GetVendorNameAndInternalName(vendor)
                });
            }
            return vendorsModel;
        }

        /// <summary>
        /// Builds the object key as "&lt;jobId&gt;/Data/&lt;fileName&gt;", so job 42 with
        /// "feed.csv" gives "42/Data/feed.csv". The URL allows a PUT for five minutes, and because
        /// the verb and content type are part of the signature, the upload must use that content
        /// type.
        /// </summary>
        public UploadURLModel GetPreSignedDataUploadUrl(JobModel job)
        {
            var bucketName = ConfigurationManager.AppSettings["AWSS3BucketName"];
            // Rejecting slashes, "." and ".." keeps the key inside the job's own Data folder.
            if (!IsPlainFileName(job.DataFileName))
            {
                throw new ArgumentException("Invalid data file name");
            }
            var filepath = $"{job.Id}/Data/{job.DataFileName}";
            var request = new GetPreSignedUrlRequest
            {
                BucketName = bucketName,
                Key = filepath,
                Verb = HttpVerb.PUT,
                ContentType = "multipart/form-data",
                Expires = DateTime.Now.AddMinutes(5)
            };
            var url = s3Client.GetPreSignedURL(request);
            return new UploadURLModel
            {
                FilePath = filepath,
                Url = url
            };
        }

        /// <summary>
        /// A null or empty name is accepted here. Any other name passes only if it contains no
        /// forward or back slash and is not "." or "..".
        /// </summary>
        static bool IsPlainFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return true;
            }
            return fileName.IndexOfAny(new[] { '/', '\\' }) < 0 && fileName != "." && fileName != "..";
        }

        public string GetPreSignedReportDownloadUrl(int taskId)
        {
            var task = _rapidJobService.GetRapidTask(taskId);
            if (task == null)
            {
                throw new NullReferenceException("No job with given job ID");
            }
            // The key is the report path stored on the task, and no verb is set, so the request's
            // default verb applies. The link expires after five minutes.
            var bucketName = ConfigurationManager.AppSettings["AWSS3BucketName"];
            string url = "";
            try
            {
                var request = new GetPreSignedUrlRequest
                {
                    BucketName = bucketName,
                    Key = task.ReportPath,
                    Expires = DateTime.Now.AddMinutes(5)
                };

                url = s3Client.GetPreSignedURL(request);
            }
            catch (Exception ex)
            {
                // The error is rethrown as a plain Exception that carries only the message, so the
                // original exception type and inner exception are not passed on.
                throw new Exception(ex.Message ?? "");
            }
            return url;
        }

        /// <summary>
        /// An incomplete job for the vendor takes priority: the method returns early with only that
        /// message, and ruleFileStatus is left at its default value. Otherwise the vendor is
        /// reported OK, and the message describes whether a rule file exists.
        /// </summary>
        public VendorStatusModel GetVendorStatus(int vendorId)
        {
            var ruleFile = _productService.GetVendorParameter(vendorId, ParameterType.RapidRuleFile);
            var response = new VendorStatusModel();
            response.isVendorOk = true;

            var incompleteJobExists = _rapidJobService.IsIncompleteRapidJobs(vendorId);
            if (incompleteJobExists)
            {
                response.isVendorOk = false;
                response.Message = "Incomplete job for vendor exists";
                return response;
            }

            if (ruleFile == null || ruleFile.ParameterValue == null)
            {
                response.ruleFileStatus = false;
                response.Message = "No rule file for vendor found";
            }
            else
            {
                response.ruleFileStatus = true;
                response.Message = "Rule file last modified on " + ruleFile.Modified.ToString();
            }

            return response;


        }

        /// <summary>
        /// The request must be multipart and the vendor must exist before any content is read. The
        /// rule file parameter is then created or overwritten with the uploaded text.
        /// </summary>
        public async Task AcceptRuleFileUpload(HttpRequestMessage request, int vendorId)
        {
            if (!request.Content.IsMimeMultipartContent())
            {
                throw new InvalidOperationException("Content issue");
            }
            var vendor = _productService.GetVendor(vendorId);
            if (vendor == null)
            {
                throw new NullReferenceException("Vendor not found for Vendor ID");
            }
            var provider = new MultipartMemoryStreamProvider();
            await request.Content.ReadAsMultipartAsync(provider);
            var content = "";
            // Each part is decoded as UTF-8 and replaces the previous text, so only the last part
            // is stored. With no parts, the saved value is an empty string.
            foreach (var file in provider.Contents)
            {
                var buffer = await file.ReadAsByteArrayAsync();
                content = Encoding.UTF8.GetString(buffer);
            }

            var dbRuleFile = _productService.GetVendorParameter(vendorId, ParameterType.RapidRuleFile);
            if (dbRuleFile == null || dbRuleFile.ParameterValue == null)
            {
                dbRuleFile = new VendorParameter()
                {
                    ParameterType = ParameterType.RapidRuleFile,
                    Enabled = true,
                    VendorId = vendorId,
                    ParameterValue = content
                };
            }
            else
            {
                dbRuleFile.ParameterValue = content;
            }
            _productService.SaveVendorParameter(dbRuleFile);
        }

        /// <summary>
        /// Puts the job back into Pending, clears its error and refreshes its rule file text. It
        /// then resets the job's DataModal task the same way, which requires that task to exist.
        /// </summary>
        public void ReQueueReports(int jobId)
        {
            var job = _rapidJobService.GetRapidJob(jobId);
            if (job == null)
            {
                throw new Exception("No job with given job ID");
            }
            var ruleFile = _productService.GetVendorParameter(job.VendorId, ParameterType.RapidRuleFile);
            job.Status = RapidStatus.Pending;
            job.IsError = false;
            job.ErrorMessage = "";
            job.RuleFile = ruleFile.ParameterValue;
            _rapidJobService.SaveRapidJob(job);

            var task = _rapidJobService.GetRapidTaskByJobIdAndTaskType(jobId, RapidTaskType.DataModal);
            task.Status = RapidStatus.Pending;
            task.IsError = false;
            task.ErrorMessage = "";
            _rapidJobService.SaveRapidTask(task);
        }
    }
}
