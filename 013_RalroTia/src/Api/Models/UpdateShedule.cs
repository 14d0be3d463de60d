/*
 * Read-only schedule view: enabled flag, days, and an hour from 0 to 23.
 */
using System;

namespace RalroTia.Api.Models;
public record UpdateShedule(bool Enabled, DayOfWeek[] DaysOfWeek, int HourOfDay);
