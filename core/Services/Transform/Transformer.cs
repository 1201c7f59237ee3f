/*
 * Converts between RapidTaskInformation, whose task fields sit in a nested RapidTask, and the flat
 * RapidTaskInformationDto. The list method maps each entity in order through CompositeEntityToDto,
 * while DtoToCompositeEntity goes back one item at a time and builds a new RapidTask. Every
 * property is copied across, so both shapes hold the same data.
 */
using System.Collections.Generic;
using System.Linq;
using MelraDex.Core.Data.Collections;
using MelraDex.Core.Data.Dto.RapidApi;
using MelraDex.Core.Data.Entities;

namespace MelraDex.Core.Services.Transform
{
    public static class Transformer
    {
        public static List<RapidTaskInformationDto> CompositeEntityListToDtoList(RapidTaskInformationCollection entities)
        {
            // Returns a new list in the same order; an empty collection gives an empty list.
            return entities.Select(CompositeEntityToDto).ToList();
        }

        static RapidTaskInformationDto CompositeEntityToDto(RapidTaskInformation entity)
        {
            // A null RapidTask makes the reads below throw; entities from
            // RowReader.ToRapidTaskInformation always have one.
            var task = entity.RapidTask;
            return new RapidTaskInformationDto
            {
                RapidTaskId = task.Id,
                RapidJobId = task.RapidJobId,
                TaskType = task.TaskType,
                Status = task.Status,
                Enabled = task.Enabled,
                StartTime = task.StartTime,
                EndTime = task.EndTime,
                IsError = task.IsError,
                ErrorMessage = task.ErrorMessage,
                ReportPath = task.ReportPath,
                InsertedRecords = entity.InsertedRecords,
                UpdatedRecords = entity.UpdatedRecords,
                DeletedRecords = entity.DeletedRecords,
                ErrorRecords = entity.ErrorRecords,
                UnchangedProductCount = entity.UnchangedProductCount,
                ReEnabledProductCount = entity.ReEnabledProductCount,
                IgnoredInRapidProductCount = entity.IgnoredInRapidProductCount,
                IgnoredSearchOptionProductCount = entity.IgnoredSearchOptionProductCount
            };
        }

        public static RapidTaskInformation DtoToCompositeEntity(RapidTaskInformationDto dto)
        {
            // The RapidTask is built new, so a DTO whose RapidTaskId is 0 gives a task that
            // SaveRapidTask would insert rather than update.
            return new RapidTaskInformation
            {
                RapidTask = new RapidTask
                {
                    Id = dto.RapidTaskId,
                    RapidJobId = dto.RapidJobId,
                    TaskType = dto.TaskType,
                    Status = dto.Status,
                    Enabled = dto.Enabled,
                    StartTime = dto.StartTime,
                    EndTime = dto.EndTime,
                    IsError = dto.IsError,
                    ErrorMessage = dto.ErrorMessage,
                    ReportPath = dto.ReportPath
                },
                InsertedRecords = dto.InsertedRecords,
                UpdatedRecords = dto.UpdatedRecords,
                DeletedRecords = dto.DeletedRecords,
                ErrorRecords = dto.ErrorRecords,
                UnchangedProductCount = dto.UnchangedProductCount,
                ReEnabledProductCount = dto.ReEnabledProductCount,
                IgnoredInRapidProductCount = dto.IgnoredInRapidProductCount,
                IgnoredSearchOptionProductCount = dto.IgnoredSearchOptionProductCount
            };
        }
    }
}
