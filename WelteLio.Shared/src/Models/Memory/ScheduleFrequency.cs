/*
 * Schedule frequency choices with implicit values from zero, so Custom is 5 and Minutes is 6.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace WelteLio.Shared.Models.Memory;

public enum ScheduleFrequency
{
    Hourly,
    Daily,
    Weekdays,
    Weekly,
    Monthly,
    Custom,
    Minutes
}
