/*
 * Reads and writes jobs and their tasks in rapid_jobs and rapid_tasks through the ServiceBase
 * helpers. A save inserts when Id is 0 and updates otherwise, then copies the values the database
 * set back onto the passed object. The public saves each open their own connection, while
 * AddNewRapidJobWithTask runs the job and task saves on one connection inside a transaction.
 * Status, state and order changes are each one SQL statement, so changes to several rows happen
 * together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraDex.Core.Data.Collections;
using MelraDex.Core.Data.Entities;
using MelraDex.Core.Data.Transform;
using Npgsql;

namespace MelraDex.Core.Services
{
    public class RapidJobService : ServiceBase
    {
        const string SaveJobSql =
            "INSERT INTO rapid_jobs (site_id, vendor_id, status, state, data_file_name, emails, job_order, rule_file, enabled, is_error, error_message, is_warning, warning_message) " +
            "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12) RETURNING *";
        const string UpdateJobSql =
            "UPDATE rapid_jobs SET (site_id, vendor_id, status, state, data_file_name, emails, job_order, rule_file, enabled, is_error, error_message, is_warning, warning_message, modified) " +
            "= (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, LOCALTIMESTAMP) WHERE id = @p13 RETURNING *";
        const string SaveTaskSql =
            "INSERT INTO rapid_tasks (rapid_job_id, task_type, status, enabled, start_time, end_time, is_error, error_message, report_path) " +
            "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8) RETURNING id";
        const string UpdateTaskSql =
            "UPDATE rapid_tasks SET (rapid_job_id, task_type, status, enabled, start_time, end_time, is_error, error_message, report_path) " +
            "= (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8) WHERE id = @p9 RETURNING id";

        public RapidJob GetRapidJob(int id)
        {
            return Fill(new List<RapidJob>(), "SELECT * FROM rapid_jobs WHERE id = @p0", RowReader.ToRapidJob, id).FirstOrDefault();
        }

        public RapidTask GetRapidTask(int id)
        {
            return Fill(new List<RapidTask>(), "SELECT * FROM rapid_tasks WHERE id = @p0", RowReader.ToRapidTask, id).FirstOrDefault();
        }

        /// <summary>
        /// COALESCE turns the null MAX of an empty table into 0, which the int cast accepts.
        /// </summary>
        public int GetRapidJobMaxOrder()
        {
            return (int)Scalar("SELECT COALESCE(MAX(job_order), 0) FROM rapid_jobs");
        }

        /// <summary>
        /// Stores a new job and, in the same transaction, its enabled DataModal task with the job's status.
        /// </summary>
        public void AddNewRapidJobWithTask(RapidJob job)
        {
            // One connection carries both saves so the transaction covers them; if either throws,
            // disposing the uncommitted transaction rolls both back.
            using (var connection = Open())
            using (var transaction = connection.BeginTransaction())
            {
                SaveRapidJob(connection, job);
                // Runs after SaveRapidJob, so job.Id already holds the new row's id.
                SaveRapidTask(connection, new RapidTask { RapidJobId = job.Id, TaskType = RapidTaskType.DataModal, Status = job.Status, Enabled = true });
                transaction.Commit();
            }
        }

        public void SaveRapidJob(RapidJob job)
        {
            using (var connection = Open())
            {
                SaveRapidJob(connection, job);
            }
        }

        public void SaveRapidTask(RapidTask task)
        {
            using (var connection = Open())
            {
                SaveRapidTask(connection, task);
            }
        }

        /// <summary>
        /// Inserts a job whose Id is 0, setting Id and Created, and updates any other; Modified becomes now.
        /// </summary>
        static void SaveRapidJob(NpgsqlConnection connection, RapidJob job)
        {
            // Single throws when no row comes back, as an update of a missing Id does, and then
            // the job object is left unchanged.
            var saved = Fill(connection, new List<RapidJob>(), job.Id == 0 ? SaveJobSql : UpdateJobSql, RowReader.ToRapidJob,
                             job.SiteId, job.VendorId, job.Status, job.State, job.DataFileName, job.Emails, job.Order, job.RuleFile,
                             job.Enabled, job.IsError, job.ErrorMessage, job.IsWarning, job.WarningMessage, job.Id).Single();
            job.Id = saved.Id;
            job.Created = saved.Created;
            job.Modified = saved.Modified;
        }

        static void SaveRapidTask(NpgsqlConnection connection, RapidTask task)
        {
            using (var command = Command(connection, task.Id == 0 ? SaveTaskSql : UpdateTaskSql,
                                         task.RapidJobId, task.TaskType, task.Status, task.Enabled, task.StartTime, task.EndTime,
                                         task.IsError, task.ErrorMessage, task.ReportPath, task.Id))
            {
                // A new task leaves with its generated Id; an updated one keeps its own.
                task.Id = (int)command.ExecuteScalar();
            }
        }

        /// <summary>
        /// The job's task of that type, or an empty task (Id 0) when it has none.
        /// </summary>
        public RapidTask GetRapidTaskByJobIdAndTaskType(int jobId, RapidTaskType taskType)
        {
            // LIMIT 1 picks the lowest id when a job has several tasks of the type; the fallback
            // means the result is never null, so test for Id 0.
            return Fill(new List<RapidTask>(), "SELECT * FROM rapid_tasks WHERE rapid_job_id = @p0 AND task_type = @p1 ORDER BY id LIMIT 1",
                        RowReader.ToRapidTask, jobId, taskType).FirstOrDefault() ?? new RapidTask();
        }

        public RapidTaskCollection GetRapidTasksByRapidJobId(int jobId)
        {
            return Fill(new RapidTaskCollection(), "SELECT * FROM rapid_tasks WHERE rapid_job_id = @p0 ORDER BY id", RowReader.ToRapidTask, jobId);
        }

        public RapidTaskInformationCollection GetRapidTasksAndCountsByRapidJobId(int jobId)
        {
            return Fill(new RapidTaskInformationCollection(), "SELECT * FROM rapid_tasks WHERE rapid_job_id = @p0 ORDER BY id",
                        RowReader.ToRapidTaskInformation, jobId);
        }

        public void UpdateJobStatus(int jobId, RapidStatus status)
        {
            Scalar("UPDATE rapid_jobs SET status = @p0, modified = LOCALTIMESTAMP WHERE id = @p1", status, jobId);
        }

        /// <summary>
        /// Sets the status; going InProgress stamps the start time and going Completed the end time.
        /// </summary>
        public void UpdateTaskStatus(int taskId, RapidStatus status)
        {
            // @p0 is compared with the InProgress and Completed integers in @p2 and @p3. For
            // example, Completed sets end_time to now and keeps start_time, while NotStarted
            // changes neither time; setting InProgress again restamps start_time.
            Scalar("UPDATE rapid_tasks SET status = @p0, " +
                   "start_time = CASE WHEN @p0 = @p2 THEN LOCALTIMESTAMP ELSE start_time END, " +
                   "end_time = CASE WHEN @p0 = @p3 THEN LOCALTIMESTAMP ELSE end_time END WHERE id = @p1",
                   status, taskId, RapidStatus.InProgress, RapidStatus.Completed);
        }

        public RapidJobCollection GetReportRapidJobs()
        {
            return GetRapidJobsByState(RapidState.Report);
        }

        public RapidJobCollection GetProductionPushRapidJobs()
        {
            return GetRapidJobsByState(RapidState.ProductionPush);
        }

        public RapidJobCollection GetCleanUpRapidJobs()
        {
            return GetRapidJobsByState(RapidState.CleanUp);
        }

        RapidJobCollection GetRapidJobsByState(RapidState state)
        {
            return Fill(new RapidJobCollection(), "SELECT * FROM rapid_jobs WHERE state = @p0 ORDER BY job_order", RowReader.ToRapidJob, state);
        }

        /// <summary>
        /// Completed jobs, newest first, rows start to end counted from 1; each filter given narrows
        /// them, the dates by the day the job was created, both days included. TotalCount counts
        /// every match.
        /// </summary>
        public RapidJobCollection GetCompletedRapidJobs(int start, int end, int? siteId, int? vendorId, DateTime? fromDate, DateTime? toDate)
        {
            // Each optional filter reads 'value IS NULL OR test', so a null argument drops that
            // test, and the casts give the null parameters a type. The dates compare by day, so
            // toDate takes in that whole day.
            const string matches = "FROM rapid_jobs WHERE state = @p0 AND (@p1::int IS NULL OR site_id = @p1) AND (@p2::int IS NULL OR vendor_id = @p2) " +
                                   "AND (@p3::date IS NULL OR created::date >= @p3::date) AND (@p4::date IS NULL OR created::date <= @p4::date)";
            // One array feeds both queries: rows start to end counted from 1 become OFFSET start-1
            // LIMIT end-start+1, so start 11 and end 20 give OFFSET 10 LIMIT 10.
            var values = new object[] { RapidState.Completed, siteId, vendorId, fromDate, toDate, start - 1, end - start + 1 };
            var jobs = Fill(new RapidJobCollection(), "SELECT * " + matches + " ORDER BY created DESC, id DESC OFFSET @p5 LIMIT @p6",
                            RowReader.ToRapidJob, values);
            // count(*) returns bigint, hence the unbox to long before int; it runs on its own
            // connection, so it can differ from the page if rows change between the two.
            jobs.TotalCount = (int)(long)Scalar("SELECT count(*) " + matches, values);
            return jobs;
        }

        /// <summary>
        /// Whether the vendor has a job that is neither completed nor cancelled.
        /// </summary>
        public bool IsIncompleteRapidJobs(int vendorId)
        {
            // Any state other than Completed or Cancelled counts, Pending and CleanUp included.
            return (bool)Scalar("SELECT EXISTS (SELECT 1 FROM rapid_jobs WHERE vendor_id = @p0 AND state NOT IN (@p1, @p2))",
                                vendorId, RapidState.Completed, RapidState.Cancelled);
        }

        /// <summary>
        /// A job still pending goes back to NotStarted with its tasks that are not completed, and
        /// gives true; any other job, or none, gives false.
        /// </summary>
        public bool UnscheduleJobAndTasks(int jobId)
        {
            // The job CTE resets only a Pending job and yields its id, and the tasks CTE resets
            // that job's tasks that are not Completed. count(*) comes back as long: 1 when the job
            // was reset, otherwise 0.
            return (long)Scalar("WITH job AS (UPDATE rapid_jobs SET status = @p1, modified = LOCALTIMESTAMP WHERE id = @p0 AND state = @p2 RETURNING id), " +
                                "tasks AS (UPDATE rapid_tasks SET status = @p1 WHERE rapid_job_id IN (SELECT id FROM job) AND status <> @p3) " +
                                "SELECT count(*) FROM job",
                                jobId, RapidStatus.NotStarted, RapidState.Pending, RapidStatus.Completed) > 0;
        }

        /// <summary>
        /// The job takes the given order, and the jobs between its old and new place move one step
        /// towards its old place.
        /// </summary>
        public void ReorderRapidJob(int jobId, int order)
        {
            // Moving a job from order 2 to 5 selects orders 2 to 5: the job becomes 5, and orders
            // 3, 4 and 5 each drop by one. Moving from 5 to 2 raises orders 2, 3 and 4 by one. A
            // missing jobId leaves the subquery empty, so nothing changes.
            Scalar("UPDATE rapid_jobs SET job_order = CASE WHEN id = @p0 THEN @p1 WHEN @p1 < job.old THEN job_order + 1 ELSE job_order - 1 END " +
                   "FROM (SELECT job_order AS old FROM rapid_jobs WHERE id = @p0) job " +
                   "WHERE id = @p0 OR job_order BETWEEN LEAST(job.old, @p1) AND GREATEST(job.old, @p1)", jobId, order);
        }
    }
}
