/*
 * Backs an authorized page that creates or edits one schedule. On initialization it loads either a
 * copy of an existing schedule from the visible configuration or a new default schedule, and the
 * page's handlers change that copy. Saving puts the copy into the service's draft configuration,
 * adding it or replacing the entry with the same id, then returns to the schedule list. Cancelling
 * returns to the list without touching the draft.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using NopeMode.Services;
using NopeMode.Shared;
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace NopeMode.Components.Pages
{
    [Authorize]
    public partial class ScheduleEdit : ComponentBase
    {
        [Inject]
        private NavigationManager NavigationManager { get; set; } = null!;

        [Inject]
        private UserConfigService UserConfigService { get; set; } = null!;

        [Parameter] public Guid? Id { get; set; }

        private Schedule _scheduleDraft = new();
        /// <summary>
        /// True only when no id was given, so saving appends instead of looking for an entry to
        /// replace.
        /// </summary>
        private bool _isNew;

        /// <summary>
        /// Null when only some days are selected, so a three-state control can show a mixed state.
        /// </summary>
        private bool? AllWeek
        {
            get =>
                _scheduleDraft.Days switch
                {
                    Day.None => false,
                    Day.AllDays => true,
                    _ => null
                };
            // The null-coalescing operator is applied before the conditional, so null counts as
            // true and selects every day.
            set => _scheduleDraft.Days = value ?? true ? Day.AllDays : Day.None;
        }

        protected override Task OnInitializedAsync()
        {
            if (Id is not null)
            {
                var existing = UserConfigService.VisibleConfig.Schedules.FirstOrDefault(x => x.Id == Id);
                // Edits go to a copy so the visible config is untouched until save. An unknown id
                // gives a blank schedule that is still saved as an edit.
                _scheduleDraft = existing is null ? new() : DeepClone(existing);
                _isNew = false;
            }
            else
            {
                // Without an id, the page starts from a named all-day schedule that covers every
                // day.
                _scheduleDraft = new Schedule()
                {
                    Name = "New schedule",
                    AllDay = true,
                    Days = Day.AllDays,
                };
                _isNew = true;
            }
            return base.OnInitializedAsync();
        }

        private async Task SaveAsync()
        {
            // A blank or whitespace-only name stops the save and leaves the user on the page.
            if (string.IsNullOrWhiteSpace(_scheduleDraft.Name))
                return;

            var draft = UserConfigService.Draft;

            if (_isNew)
            {
                draft.Schedules.Add(_scheduleDraft);
            }
            else
            {
                // An edited schedule whose id is not yet in the draft is appended, so the edit is
                // kept.
                var idx = draft.Schedules.FindIndex(s => s.Id == _scheduleDraft.Id);
                if (idx >= 0)
                    draft.Schedules[idx] = _scheduleDraft;
                else
                    draft.Schedules.Add(_scheduleDraft);
            }

            NavigationManager.NavigateTo("/schedules", false);
        }

        private void Cancel()
        {
            NavigationManager.NavigateTo("/schedules", false);
        }

        private static Schedule DeepClone(Schedule source)
        {
            var json = JsonSerializer.Serialize(source);
            // A round trip through JSON copies whatever the serializer writes, so edits to the
            // result do not reach the source. A null result falls back to a blank schedule.
            return JsonSerializer.Deserialize<Schedule>(json) ?? new Schedule();
        }

        private void SetTimeSafe(TimeSpan? time, Action<TimeOnly> setter)
        {
            if (time is null)
                return;

            setter(TimeOnly.FromTimeSpan(time.Value));
        }

        private void OnStartChanged(ChangeEventArgs e)
        {
            // Text that does not parse is ignored and the earlier time is kept. For example,
            // "08:30" parses to 8 hours 30 minutes and is stored as 08:30.
            if (e.Value is string str && TimeSpan.TryParse(str, out var t))
                SetTimeSafe(t, x => _scheduleDraft.Start = x);
        }

        private void OnEndChanged(ChangeEventArgs e)
        {
            if (e.Value is string str && TimeSpan.TryParse(str, out var t))
                SetTimeSafe(t, x => _scheduleDraft.End = x);
        }

        private string GetChipClass(bool active)
        {
            return active ? "schedule-edit-chip schedule-edit-chip-active" : "schedule-edit-chip";
        }
    }
}
