namespace valdetor.Studio.Website.Controllers.API.Filters.Mapping
{
	/// <summary>
	/// Converts engine filter objects to and from the JSON configuration format expected by the REST API.
	/// Each engine filter stores its state via SaveSettings/LoadSettings; these methods create temporary
	/// engine instances, populate them from typed API DTOs (or load them from a saved configuration and extract DTOs),
	/// and delegate serialization to the engine's own SaveSettingsToString() method.
	///
	/// Conventions for units:
	///   - All duration/timespan DTO values are expressed in the stated unit (e.g. "Hours").
	///   - Engine filters use TimeSpan internally; UnitToTimeSpan/TimeSpanToUnit handle the conversion.
	///   - Engine percentage filters (FilterActivityFrequency, FilterVariantFrequency) store the
	///     percentage as a 0-1 fraction, so the mappers divide by 100 going in and multiply by 100 coming out.
	/// </summary>
	public static class FilterMappers
	{
		#region Activity filters

		/// <summary>
		/// Converts a FilterActivityMoreThanDto to the JSON configuration string expected by FilterActivityMoreThan.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterActivityMoreThanDto dto)
		{
			// Every ToConfiguration overload rejects a null DTO with ArgumentNullException before
			// creating an engine filter.
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Activity.FilterActivityMoreThan
			{
				ActivityValue = dto.ActivityValue,
				MoreThanCount = dto.MoreThanCount,
				KeepSelected = dto.KeepSelected
			};
			// Serialization is left entirely to the engine filter, so the saved text format is
			// defined by the engine filter rather than by this mapper.
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Converts the JSON configuration string from a FilterData.FilterConfiguration field to a typed FilterActivityMoreThanDto.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterActivityMoreThanDto FromActivityMoreThanConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Activity.FilterActivityMoreThan();
			// Blank or whitespace configuration skips loading, so the DTO gets the fresh filter's
			// default values instead of an error. Every From* method built on LoadSettingsFromText
			// follows this rule.
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterActivityMoreThanDto
			{
				ActivityValue = filter.ActivityValue ?? string.Empty,
				MoreThanCount = filter.MoreThanCount,
				KeepSelected = filter.KeepSelected
			};
		}

		#endregion

		#region Follows filters

		/// <summary>
		/// Converts a FilterFollowsDto to the JSON configuration string expected by FilterFollows.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterFollowsDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Follows.FilterFollows
			{
				ActivityFirst = dto.ActivityFirst,
				ActivityFollows = dto.ActivityFollows,
				FollowMethod = dto.FollowMethod,
				RemoveFilter = dto.RemoveFilter,
				AttributeName = dto.AttributeName,
				CompareAttributeName = dto.CompareAttributeName,
				UseDateIfNoTime = dto.UseDateIfNoTime
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Converts the JSON configuration string from a FilterData.FilterConfiguration field to a typed FilterFollowsDto.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterFollowsDto FromFollowsConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Follows.FilterFollows();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterFollowsDto
			{
				ActivityFirst = filter.ActivityFirst ?? string.Empty,
				ActivityFollows = filter.ActivityFollows ?? string.Empty,
				FollowMethod = filter.FollowMethod,
				RemoveFilter = filter.RemoveFilter,
				AttributeName = filter.AttributeName,
				CompareAttributeName = filter.CompareAttributeName,
				UseDateIfNoTime = filter.UseDateIfNoTime
			};
		}

		#endregion

		#region Duration filters

		/// <summary>
		/// Converts a FilterTimeBetweenActivitiesDto to the JSON configuration string expected by FilterTimeBetweenActivities.
		/// TimeSpanDurationTypeEnum values Second, Minute, Hour, Day, Week, Month, and Year are supported;
		/// any other unit is treated as hours.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterTimeBetweenActivitiesDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Duration.FilterTimeBetweenActivities
			{
				ActivityName1 = dto.ActivityName1,
				ActivityNameFirstLast1 = dto.ActivityNameFirstLast1,
				ActivityName2 = dto.ActivityName2,
				ActivityNameFirstLast2 = dto.ActivityNameFirstLast2,
				CompareMethod = dto.CompareMethod,
				RemoveFilter = dto.RemoveFilter,
				UseWorkingCalendar = dto.UseWorkingCalendar
			};

			// The value is converted with DurationUnit before the mode is checked. For example, 2
			// with Day gives 48 hours, and an unrecognised unit treats 2 as 2 hours.
			var ts = UnitToTimeSpan(dto.DurationValue, dto.DurationUnit);
			// In Between mode, the single DurationValue becomes the lower bound and
			// CompareValue is never set. In every other mode, only CompareValue is set and
			// Min/MaxTimeSpan keep their engine defaults.
			if (dto.CompareMethod == Engine.FilterAndCalculator.Filter.CompareMethodEnum.Between)
			{
				filter.MinTimeSpan = ts;
				// When no upper value is given, MaxTimeSpan is null. The upper bound uses the same
				// DurationUnit as the lower bound.
				filter.MaxTimeSpan = dto.DurationValueUpper is not null ? UnitToTimeSpan(dto.DurationValueUpper.Value, dto.DurationUnit) : null;
			}
			else
			{
				filter.CompareValue = ts;
			}

			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Converts the JSON configuration string from a FilterData.FilterConfiguration field to a typed FilterTimeBetweenActivitiesDto.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterTimeBetweenActivitiesDto FromTimeBetweenActivitiesConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Duration.FilterTimeBetweenActivities();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			// Durations always come back expressed in days, whatever unit was sent originally. For
			// example, a saved 36 hours is returned as DurationValue 1.5 with DurationUnit Day.
			var (durationValue, durationValueUpper, durationUnit) = ExtractDurationFields(filter);

			return new Controllers.API.Filters.Dto.FilterTimeBetweenActivitiesDto
			{
				ActivityName1 = filter.ActivityName1,
				ActivityNameFirstLast1 = filter.ActivityNameFirstLast1,
				ActivityName2 = filter.ActivityName2,
				ActivityNameFirstLast2 = filter.ActivityNameFirstLast2,
				CompareMethod = filter.CompareMethod,
				DurationValue = durationValue,
				DurationValueUpper = durationValueUpper,
				DurationUnit = durationUnit,
				UseWorkingCalendar = filter.UseWorkingCalendar,
				RemoveFilter = filter.RemoveFilter
			};
		}

		#endregion

		#region Attribute filters

		/// <summary>
		/// Converts a FilterAttributeDto to the JSON configuration string expected by FilterAttribute.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterAttributeDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// Unwrapping must run before coercion. CoerceForCompareMethod only recognises a plain
			// string, and a JsonElement holding a string would pass through it untouched.
			var unwrappedArray = UnwrapJsonElementArray(dto.CompareArray);
			// CompareValue, LowerValue and UpperValue are coerced by the same method, so range
			// bounds get the same date handling as a single value.
			var coercedCompareValue = CoerceForCompareMethod(UnwrapJsonElement(dto.CompareValue), dto.CompareMethod);
			var coercedLower = CoerceForCompareMethod(UnwrapJsonElement(dto.LowerValue), dto.CompareMethod);
			var coercedUpper = CoerceForCompareMethod(UnwrapJsonElement(dto.UpperValue), dto.CompareMethod);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Attribute.FilterAttribute
			{
				ColumnName = dto.ColumnName,
				CompareMethod = dto.CompareMethod,
				RemoveFilter = dto.RemoveFilter,
				ActivityNameIfEventAttribute = dto.ActivityNameIfEventAttribute,
				TimeSpanUnits = dto.TimeSpanUnits,
				CompareValue = coercedCompareValue,
				CompareArray = unwrappedArray,
				LowerValue = coercedLower,
				UpperValue = coercedUpper
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Date compare methods need DateTime values (the engine's IsDate predicate filters out non-DateTime values).
		/// If the source is a string in a day-based method, parse it with the invariant culture, assuming UTC.
		/// </summary>
		private static object CoerceForCompareMethod(object value, valdetor.Engine.FilterAndCalculator.Filter.CompareMethodEnum method)
		{
			// Only a string paired with one of the Day* compare methods is parsed; anything else,
			// including a string that fails to parse, is returned unchanged. AssumeUniversal
			// treats text with no offset as UTC. AdjustToUniversal converts text that has an
			// offset to UTC, so the result always has Kind Utc.
			if (value is string s
				&& IsDayCompareMethod(method)
				&& DateTime.TryParse(
					s,
					System.Globalization.CultureInfo.InvariantCulture,
					System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal,
					out var parsed))
			{
				// The result is a DateTime so the engine's date comparison sees a real date value
				// instead of text.
				return parsed;
			}
			// Non-date methods keep the raw value, so numeric and text comparisons get exactly
			// what the caller sent.
			return value;
		}

		/// <summary>
		/// These five methods are the only ones that trigger string-to-DateTime coercion. A new
		/// Day* method must be added here, or its string values will reach the engine unparsed.
		/// </summary>
		private static bool IsDayCompareMethod(Engine.FilterAndCalculator.Filter.CompareMethodEnum method)
			=> method == Engine.FilterAndCalculator.Filter.CompareMethodEnum.DayEqual
			|| method == Engine.FilterAndCalculator.Filter.CompareMethodEnum.DayGreaterThan
			|| method == Engine.FilterAndCalculator.Filter.CompareMethodEnum.DayGreaterThanOrEqual
			|| method == Engine.FilterAndCalculator.Filter.CompareMethodEnum.DayLessThan
			|| method == Engine.FilterAndCalculator.Filter.CompareMethodEnum.DayLessThanOrEqual;

		/// <summary>
		/// Converts the JSON configuration string from a FilterData.FilterConfiguration field to a typed FilterAttributeDto.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterAttributeDto FromAttributeConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Attribute.FilterAttribute();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterAttributeDto
			{
				ColumnName = filter.ColumnName ?? string.Empty,
				CompareMethod = filter.CompareMethod,
				CompareValue = filter.CompareValue,
				CompareArray = ToObjectArray(filter.CompareArray),
				LowerValue = filter.LowerValue,
				UpperValue = filter.UpperValue,
				TimeSpanUnits = filter.TimeSpanUnits,
				ActivityNameIfEventAttribute = filter.ActivityNameIfEventAttribute,
				RemoveFilter = filter.RemoveFilter
			};
		}

		#endregion

		#region AttributeEvents filters

		/// <summary>
		/// Converts a FilterAttributeEventsDto to the JSON configuration string expected by FilterAttributeEvents.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterAttributeEventsDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Attribute.FilterAttributeEvents
			{
				ColumnName = dto.ColumnName,
				CompareMethod = dto.CompareMethod,
				RemoveFilter = dto.RemoveFilter,
				TimeSpanUnits = dto.TimeSpanUnits,
				CompareValue = UnwrapJsonElement(dto.CompareValue),
				CompareArray = UnwrapJsonElementArray(dto.CompareArray)
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Converts the JSON configuration string from a FilterData.FilterConfiguration field to a typed FilterAttributeEventsDto.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterAttributeEventsDto FromAttributeEventsConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Attribute.FilterAttributeEvents();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterAttributeEventsDto
			{
				ColumnName = filter.ColumnName ?? string.Empty,
				CompareMethod = filter.CompareMethod,
				CompareValue = filter.CompareValue,
				CompareArray = ToObjectArray(filter.CompareArray),
				TimeSpanUnits = filter.TimeSpanUnits,
				RemoveFilter = filter.RemoveFilter
			};
		}

		#endregion

		#region Date filters

		/// <summary>
		/// Converts a FilterDateDto to the JSON configuration string expected by FilterDate.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterDateDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Date.FilterDate
			{
				StartDateSelection = ToEngineDateSelection(dto.StartDateSelection),
				EndDateSelection = ToEngineDateSelection(dto.EndDateSelection),
				FilterType = dto.FilterType,
				ActivityName = dto.ActivityName,
				AttributeName = dto.AttributeName,
				RemoveFilter = dto.RemoveFilter
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Converts the JSON configuration string from a FilterData.FilterConfiguration field to a typed FilterDateDto.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterDateDto FromDateConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Date.FilterDate();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterDateDto
			{
				StartDateSelection = FromEngineDateSelection(filter.StartDateSelection),
				EndDateSelection = FromEngineDateSelection(filter.EndDateSelection),
				FilterType = filter.FilterType,
				ActivityName = filter.ActivityName,
				AttributeName = filter.AttributeName,
				RemoveFilter = filter.RemoveFilter
			};
		}

		#endregion

		#region TimeSpan conversion helpers

		/// <summary>
		/// Converts a double value in the specified unit to a TimeSpan.
		/// Month and Year use 30 and 365 days respectively (consistent with valdetor's existing time filter behavior).
		/// </summary>
		private static TimeSpan ToTimeSpan(double value, Engine.SuperMath.TimeSpanDurationTypeEnum unit)
		{
			return unit switch
			{
				Engine.SuperMath.TimeSpanDurationTypeEnum.Second => TimeSpan.FromSeconds(value),
				Engine.SuperMath.TimeSpanDurationTypeEnum.Minute => TimeSpan.FromMinutes(value),
				Engine.SuperMath.TimeSpanDurationTypeEnum.Hour => TimeSpan.FromHours(value),
				Engine.SuperMath.TimeSpanDurationTypeEnum.Day => TimeSpan.FromDays(value),
				Engine.SuperMath.TimeSpanDurationTypeEnum.Week => TimeSpan.FromDays(value * 7),
				Engine.SuperMath.TimeSpanDurationTypeEnum.Month => TimeSpan.FromDays(value * 30),
				Engine.SuperMath.TimeSpanDurationTypeEnum.Year => TimeSpan.FromDays(value * 365),
				_ => TimeSpan.FromDays(value)
			};
		}

		/// <summary>
		/// Converts a TimeSpan to a double value expressed in the specified unit.
		/// Month and Year use 30 and 365 days respectively (consistent with valdetor's existing time filter behavior).
		/// </summary>
		private static double FromTimeSpan(TimeSpan ts, Engine.SuperMath.TimeSpanDurationTypeEnum unit) =>
			unit switch
			{
				Engine.SuperMath.TimeSpanDurationTypeEnum.Second => ts.TotalSeconds,
				Engine.SuperMath.TimeSpanDurationTypeEnum.Minute => ts.TotalMinutes,
				Engine.SuperMath.TimeSpanDurationTypeEnum.Hour => ts.TotalHours,
				Engine.SuperMath.TimeSpanDurationTypeEnum.Day => ts.TotalDays,
				Engine.SuperMath.TimeSpanDurationTypeEnum.Week => ts.TotalDays / 7,
				Engine.SuperMath.TimeSpanDurationTypeEnum.Month => ts.TotalDays / 30,
				Engine.SuperMath.TimeSpanDurationTypeEnum.Year => ts.TotalDays / 365,
				_ => ts.TotalDays
			};

		/// <summary>
		/// Extracts the effective double value and upper bound from a FilterTimeBetweenActivities instance.
		/// Handles the ambiguity where both CompareValue and MinTimeSpan can be set from the text
		/// representation — checks CompareMethod first to decide which field is authoritative.
		/// </summary>
		private static (double value, double? valueUpper, Engine.SuperMath.TimeSpanDurationTypeEnum unit) ExtractDurationFields(
			Engine.FilterAndCalculator.Filter.Duration.FilterTimeBetweenActivities filter)
		{
			// For Between mode, the engine stores values in MinTimeSpan / MaxTimeSpan.
			// For all other modes, the engine stores a single value in CompareValue.
			if (filter.CompareMethod == Engine.FilterAndCalculator.Filter.CompareMethodEnum.Between)
			{
				// A missing lower bound is reported as 0 days rather than null.
				var minTs = filter.MinTimeSpan ?? TimeSpan.Zero;
				// Normalise to Days as the canonical unit; DTO consumers can convert further.
				return (minTs.TotalDays,
					filter.MaxTimeSpan?.TotalDays,
					Engine.SuperMath.TimeSpanDurationTypeEnum.Day);
			}

			// A missing CompareValue is reported as 0 days, so an unset filter and an explicit
			// zero look the same after loading.
			var cv = filter.CompareValue ?? TimeSpan.Zero;
			return (cv.TotalDays, null, Engine.SuperMath.TimeSpanDurationTypeEnum.Day);
		}

		#endregion

		#region JsonElement helpers

		/// <summary>
		/// Unwraps a System.Text.Json.JsonElement produced when binding object-typed properties from a
		/// JSON body. The engine filters cannot handle a JsonElement directly.
		/// Non-JsonElement values pass through unchanged.
		/// </summary>
		public static object UnwrapJsonElement(object value)
		{
			// Values that came from somewhere other than JSON binding, such as engine-loaded
			// objects, pass straight through.
			if (value is not System.Text.Json.JsonElement element)
			{
				return value;
			}

			return element.ValueKind switch
			{
				System.Text.Json.JsonValueKind.String => element.GetString(),
				System.Text.Json.JsonValueKind.Number => element.TryGetInt32(out var i) ? (object)i
					: element.TryGetInt64(out var l) ? (object)l
					: element.GetDouble(),
				System.Text.Json.JsonValueKind.True => true,
				System.Text.Json.JsonValueKind.False => false,
				System.Text.Json.JsonValueKind.Null => null,
				System.Text.Json.JsonValueKind.Undefined => null,
				System.Text.Json.JsonValueKind.Array => UnwrapJsonElementArray(element),
				_ => value
			};
		}

		/// <summary>
		/// Unwraps a collection whose elements may include JsonElements, or an object that is itself
		/// a JsonElement representing an array. Returns an array of unwrapped values if the source
		/// was a collection; returns the input unchanged for anything else.
		/// </summary>
		/// <remarks>
		/// When every unwrapped element shares a simple type, the result is narrowed to a typed array
		/// (see NarrowArrayType). This matters for the engine's Contains comparison path,
		/// which requires CompareArray to be a typed collection (it reflection-reads the runtime
		/// type to find an Array property). Plain object[] fails the type check.
		/// </remarks>
		public static object UnwrapJsonElementArray(object value)
		{
			// Null stays null and is not turned into an empty array. An empty array is returned
			// only for an empty collection.
			if (value is null)
			{
				return null;
			}

			IEnumerable<object> source = null;
			// Only a JsonElement of kind Array is enumerated. Any other JsonElement falls through
			// to the source-is-null branch and is returned unchanged.
			if (value is System.Text.Json.JsonElement jsonElement && jsonElement.ValueKind == System.Text.Json.JsonValueKind.Array)
			{
				source = jsonElement.EnumerateArray().Select(e => (object)e);
			}
			else if (value is object[] objectArray)
			{
				source = objectArray;
			}
			else if (value is System.Collections.IEnumerable enumerable && value is not string)
			{
				source = enumerable.Cast<object>();
			}

			if (source is null)
			{
				// A scalar given where an array was expected is returned as it is, not wrapped in
				// an array.
				return value;
			}

			// Elements are unwrapped one by one, so a collection mixing JsonElements and plain
			// values is handled.
			var unwrapped = source.Select(UnwrapJsonElement).ToArray();
			return NarrowArrayType(unwrapped);
		}

		/// <summary>
		/// Narrows an object[] of unwrapped JSON element values to a typed array when every element
		/// shares the same simple type. The engine's Contains comparison path requires a typed
		/// collection whose element type matches the column (string arrays for text columns, int
		/// arrays for Int32 columns, etc.) — it reflection-reads the runtime type to find an Array
		/// property. Plain object[] fails that type check. Mixed-type arrays are left as object[]
		/// and will behave per the engine's existing fallback.
		/// </summary>
		private static object NarrowArrayType(object[] items)
		{
			// An empty input always produces string[], whatever element type the column has.
			if (items.Length == 0)
			{
				return Array.Empty<string>();
			}

			// This check runs first, so an array made only of strings becomes string[] even if the
			// strings look like numbers.
			if (items.All(x => x is string))
			{
				return items.Cast<string>().ToArray();
			}

			// JSON Number can unwrap to an int, a long, or a double depending on integral range.
			// For the Contains comparison path the engine just needs a non-object[] array with
			// reasonable values, which for integer columns means int[]; for wider or non-integer
			// numbers a long[] or object[] fallback is needed. Prefer int when every value fits.
			if (items.All(x => x is int or null))
			{
				// The element type is int?, not int, so null entries survive narrowing.
				return items.Select(x => (int?)x).ToArray();
			}
			// Reached only when at least one value needed Int64. For example, [1, 3000000000]
			// becomes long?[] { 1, 3000000000 }.
			if (items.All(x => x is long or int or null))
			{
				// Ints are widened to long so that every element fits one long? array.
				return items.Select(x => x is int i ? (long?)i : (long?)x).ToArray();
			}
			// Any double, bool, or mix of strings and numbers leaves the array as object[].
			return items;
		}

		/// <summary>
		/// Converts a stored CompareArray (string[], int?[], long?[] or object[]) back to an object[]
		/// for the DTO. Any other type yields null.
		/// </summary>
		private static object[] ToObjectArray(object source)
		{
			// This switch covers exactly the array types NarrowArrayType can produce, plus
			// object[]. Any other stored type, such as int[] or double[], makes the DTO array
			// null.
			switch (source)
			{
				// A missing CompareArray stays null in the DTO, not empty.
				case null:
					return null;
				case string[] stringArray:
					return stringArray.Cast<object>().ToArray();
				case int?[] nullableIntArray:
					return nullableIntArray.Cast<object>().ToArray();
				case long?[] nullableLongArray:
					return nullableLongArray.Cast<object>().ToArray();
				case object[] objectArray:
					return objectArray;
				default:
					return null;
			}
		}

		#endregion

		#region DateSelection helpers

		private static Engine.FilterAndCalculator.Filter.Date.DateSelection ToEngineDateSelection(Controllers.API.Filters.Dto.DateSelectionDto dto)
		{
			// A null DTO gives a null engine selection; otherwise, all four fields are copied one
			// to one.
			if (dto == null)
			{
				return null;
			}
			return new Engine.FilterAndCalculator.Filter.Date.DateSelection
			{
				Time = dto.Time,
				Variable = dto.Variable,
				NumberOfPeriods = dto.NumberOfPeriods,
				TimeDirection = dto.TimeDirection
			};
		}

		private static Controllers.API.Filters.Dto.DateSelectionDto FromEngineDateSelection(Engine.FilterAndCalculator.Filter.Date.DateSelection selection)
		{
			// A null engine selection gives a null DTO; otherwise, all four fields are copied one
			// to one.
			if (selection == null)
			{
				return null;
			}
			return new Controllers.API.Filters.Dto.DateSelectionDto
			{
				Time = selection.Time,
				Variable = selection.Variable,
				NumberOfPeriods = selection.NumberOfPeriods,
				TimeDirection = selection.TimeDirection
			};
		}

		#endregion

		#region Activity filters (session 9)

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterActivityNotPresentDto"/> to the JSON configuration
		/// string expected by <see cref="valdetor.Engine.FilterAndCalculator.Filter.Activity.FilterActivityNotPresent"/>.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterActivityNotPresentDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Activity.FilterActivityNotPresent
			{
				ActivityValue = dto.ActivityValue
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Converts the JSON configuration string from a FilterData.FilterConfiguration field to a typed
		/// <see cref="Controllers.API.Filters.Dto.FilterActivityNotPresentDto"/>.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterActivityNotPresentDto FromActivityNotPresentConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Activity.FilterActivityNotPresent();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterActivityNotPresentDto
			{
				ActivityValue = filter.ActivityValue ?? string.Empty
			};
		}

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterActivityOnceDto"/> to the JSON configuration
		/// string expected by <see cref="valdetor.Engine.FilterAndCalculator.Filter.Activity.FilterActivityOnce"/>.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterActivityOnceDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Activity.FilterActivityOnce
			{
				ActivityValue = dto.ActivityValue
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Converts the JSON configuration string from a FilterData.FilterConfiguration field to a typed
		/// <see cref="Controllers.API.Filters.Dto.FilterActivityOnceDto"/>.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterActivityOnceDto FromActivityOnceConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Activity.FilterActivityOnce();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterActivityOnceDto
			{
				ActivityValue = filter.ActivityValue ?? string.Empty
			};
		}

		#endregion

		#region Case filters (session 9)

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterFirstCasesDto"/> to the JSON configuration
		/// string expected by <see cref="valdetor.Engine.FilterAndCalculator.Filter.Case.FilterFirstCases"/>.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterFirstCasesDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Case.FilterFirstCases
			{
				NumberOfCases = dto.NumberOfCases
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Converts the JSON configuration string from a FilterData.FilterConfiguration field to a typed
		/// <see cref="Controllers.API.Filters.Dto.FilterFirstCasesDto"/>.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterFirstCasesDto FromFirstCasesConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Case.FilterFirstCases();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterFirstCasesDto
			{
				NumberOfCases = filter.NumberOfCases
			};
		}

		#endregion

		#region Event filters (session 9)

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterMaxEndTimeDto"/> to the JSON configuration
		/// string expected by <see cref="valdetor.Engine.FilterAndCalculator.Filter.Event.FilterMaxEndTime"/>.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterMaxEndTimeDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// A missing EndTime is stored as DateTime.MinValue. Loading it back gives MinValue,
			// not null.
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Event.FilterMaxEndTime
			{
				EndTime = dto.EndTime ?? DateTime.MinValue
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Converts the JSON configuration string from a FilterData.FilterConfiguration field to a typed
		/// <see cref="Controllers.API.Filters.Dto.FilterMaxEndTimeDto"/>.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterMaxEndTimeDto FromMaxEndTimeConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Event.FilterMaxEndTime();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterMaxEndTimeDto
			{
				EndTime = filter.EndTime
			};
		}

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterMinStartTimeDto"/> to the JSON configuration
		/// string expected by <see cref="valdetor.Engine.FilterAndCalculator.Filter.Event.FilterMinStartTime"/>.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterMinStartTimeDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Event.FilterMinStartTime
			{
				StartTime = dto.StartTime ?? DateTime.MinValue
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Converts the JSON configuration string from a FilterData.FilterConfiguration field to a typed
		/// <see cref="Controllers.API.Filters.Dto.FilterMinStartTimeDto"/>.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterMinStartTimeDto FromMinStartTimeConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Event.FilterMinStartTime();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterMinStartTimeDto
			{
				StartTime = filter.StartTime
			};
		}

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterRemoveZeroDurationCasesDto"/> to the JSON
		/// configuration string expected by
		/// <see cref="valdetor.Engine.FilterAndCalculator.Filter.Duration.FilterRemoveZeroDurationCases"/>.
		/// The engine filter has no configurable fields.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterRemoveZeroDurationCasesDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// No DTO field is copied. The DTO is only checked for null, and the output is the
			// default settings of a fresh engine filter.
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Duration.FilterRemoveZeroDurationCases();
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Parses a FilterData.FilterConfiguration JSON payload for "Remove Cases with Zero Duration".
		/// The engine filter has no configurable fields, so the DTO result is always empty.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterRemoveZeroDurationCasesDto FromRemoveZeroDurationCasesConfiguration(string configuration) =>
			new Controllers.API.Filters.Dto.FilterRemoveZeroDurationCasesDto();

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterRemoveSingleEventCasesDto"/> to the JSON
		/// configuration string expected by
		/// <see cref="valdetor.Engine.FilterAndCalculator.Filter.Event.FilterRemoveSingleEventCases"/>.
		/// The engine filter has no configurable fields.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterRemoveSingleEventCasesDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// No DTO field is copied. The DTO is only checked for null, and the output is the
			// default settings of a fresh engine filter.
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Event.FilterRemoveSingleEventCases();
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Parses a FilterData.FilterConfiguration JSON payload for "Remove Cases with Single Event Only".
		/// The engine filter has no configurable fields, so the DTO result is always empty.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterRemoveSingleEventCasesDto FromRemoveSingleEventCasesConfiguration(string configuration) =>
			new Controllers.API.Filters.Dto.FilterRemoveSingleEventCasesDto();

		#endregion

		#region Variant filters (session 9)

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterSelectedVariantDto"/> to the JSON configuration
		/// string expected by <see cref="valdetor.Engine.FilterAndCalculator.Filter.Variant.FilterSelectedVariant"/>.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterSelectedVariantDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Variant.FilterSelectedVariant
			{
				Variant = dto.Variant
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Converts the JSON configuration string from a FilterData.FilterConfiguration field to a typed
		/// <see cref="Controllers.API.Filters.Dto.FilterSelectedVariantDto"/>.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterSelectedVariantDto FromSelectedVariantConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Variant.FilterSelectedVariant();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterSelectedVariantDto
			{
				Variant = filter.Variant ?? string.Empty
			};
		}

		#endregion

		#region Loop filters (session 11)

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterActivityLoopsDto"/> to the JSON configuration
		/// string expected by <see cref="valdetor.Engine.FilterAndCalculator.Filter.Event.FilterActivityLoops"/>.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterActivityLoopsDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Event.FilterActivityLoops
			{
				DeduplicationMethod = dto.DeduplicationMethod
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Converts the JSON configuration string from a FilterData.FilterConfiguration field to a typed
		/// <see cref="Controllers.API.Filters.Dto.FilterActivityLoopsDto"/>.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterActivityLoopsDto FromActivityLoopsConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Event.FilterActivityLoops();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterActivityLoopsDto
			{
				DeduplicationMethod = filter.DeduplicationMethod
			};
		}

		#endregion

		#region Content filters (session 11)

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterEventAttributeContainDto"/> to the JSON configuration
		/// string expected by <see cref="valdetor.Engine.FilterAndCalculator.Filter.Event.FilterEventAttributeContain"/>.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterEventAttributeContainDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Event.FilterEventAttributeContain
			{
				EventColumnName = dto.EventColumnName,
				SearchForText = dto.SearchForText,
				KeepSelected = dto.KeepSelected
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Converts the JSON configuration string from a FilterData.FilterConfiguration field to a typed
		/// <see cref="Controllers.API.Filters.Dto.FilterEventAttributeContainDto"/>.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterEventAttributeContainDto FromEventAttributeContainConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Event.FilterEventAttributeContain();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterEventAttributeContainDto
			{
				EventColumnName = filter.EventColumnName ?? string.Empty,
				SearchForText = filter.SearchForText ?? string.Empty,
				KeepSelected = filter.KeepSelected
			};
		}

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterCaseAttributeContainDto"/> to the JSON configuration
		/// string expected by <see cref="valdetor.Engine.FilterAndCalculator.Filter.Case.FilterCaseAttributeContain"/>.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterCaseAttributeContainDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Case.FilterCaseAttributeContain
			{
				CaseColumnName = dto.CaseColumnName,
				SearchForText = dto.SearchForText,
				KeepSelected = dto.KeepSelected
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Converts the JSON configuration string from a FilterData.FilterConfiguration field to a typed
		/// <see cref="Controllers.API.Filters.Dto.FilterCaseAttributeContainDto"/>.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterCaseAttributeContainDto FromCaseAttributeContainConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Case.FilterCaseAttributeContain();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterCaseAttributeContainDto
			{
				CaseColumnName = filter.CaseColumnName ?? string.Empty,
				SearchForText = filter.SearchForText ?? string.Empty,
				KeepSelected = filter.KeepSelected
			};
		}

		#endregion

		#region Attribute filters (session 11)

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterEventAttributesMustAllBeTheSameDto"/> to the JSON
		/// configuration string expected by
		/// <see cref="valdetor.Engine.FilterAndCalculator.Filter.FilterEventAttributesMustAllBeTheSame"/>.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterEventAttributesMustAllBeTheSameDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.FilterEventAttributesMustAllBeTheSame
			{
				EventColumnName = dto.EventColumnName
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Converts the JSON configuration string from a FilterData.FilterConfiguration field to a typed
		/// <see cref="Controllers.API.Filters.Dto.FilterEventAttributesMustAllBeTheSameDto"/>.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterEventAttributesMustAllBeTheSameDto FromEventAttributesMustAllBeTheSameConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.FilterEventAttributesMustAllBeTheSame();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterEventAttributesMustAllBeTheSameDto
			{
				EventColumnName = filter.EventColumnName ?? string.Empty
			};
		}

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterEventAttributesNotAllTheSameDto"/> to the JSON
		/// configuration string expected by
		/// <see cref="valdetor.Engine.FilterAndCalculator.Filter.FilterEventAttributesNotAllTheSame"/>.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterEventAttributesNotAllTheSameDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.FilterEventAttributesNotAllTheSame
			{
				EventColumnName = dto.EventColumnName
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Converts the JSON configuration string from a FilterData.FilterConfiguration field to a typed
		/// <see cref="Controllers.API.Filters.Dto.FilterEventAttributesNotAllTheSameDto"/>.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterEventAttributesNotAllTheSameDto FromEventAttributesNotAllTheSameConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.FilterEventAttributesNotAllTheSame();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterEventAttributesNotAllTheSameDto
			{
				EventColumnName = filter.EventColumnName ?? string.Empty
			};
		}

		#endregion

		#region Overall Frequency filters (session 11)

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterActivityFrequencyDto"/> to the JSON
		/// configuration string expected by
		/// <see cref="valdetor.Engine.FilterAndCalculator.Filter.Activity.FilterActivityFrequency"/>.
		/// Converts user-facing percentage (0-100) to the engine's 0-1 fraction by dividing by 100.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterActivityFrequencyDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Activity.FilterActivityFrequency
			{
				MinimumPercent = dto.MinimumPercent / 100.0,
				MaximumPercent = dto.MaximumPercent / 100.0
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Converts the JSON configuration string to a typed FilterActivityFrequencyDto,
		/// converting the engine's 0-1 fraction to user-facing percentage (0-100) by multiplying by 100.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterActivityFrequencyDto FromActivityFrequencyConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Activity.FilterActivityFrequency();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterActivityFrequencyDto
			{
				MinimumPercent = filter.MinimumPercent * 100.0,
				MaximumPercent = filter.MaximumPercent * 100.0
			};
		}

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterVariantFrequencyDto"/> to the JSON
		/// configuration string expected by
		/// <see cref="valdetor.Engine.FilterAndCalculator.Filter.Variant.FilterVariantFrequency"/>.
		/// Converts user-facing percentage (0-100) to the engine's 0-1 fraction by dividing by 100.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterVariantFrequencyDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Variant.FilterVariantFrequency
			{
				MinimumPercent = dto.MinimumPercent / 100.0,
				MaximumPercent = dto.MaximumPercent / 100.0
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Converts the JSON configuration string to a typed FilterVariantFrequencyDto,
		/// converting the engine's 0-1 fraction to user-facing percentage (0-100) by multiplying by 100.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterVariantFrequencyDto FromVariantFrequencyConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Variant.FilterVariantFrequency();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterVariantFrequencyDto
			{
				MinimumPercent = filter.MinimumPercent * 100.0,
				MaximumPercent = filter.MaximumPercent * 100.0
			};
		}

		#endregion

		#region Overall Frequency filters - FilterSmallEnds (session 15B)

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterSmallEndsDto"/> to the JSON configuration
		/// string expected by
		/// <see cref="valdetor.Engine.FilterAndCalculator.Filter.Advanced.FilterSmallEnds"/>.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterSmallEndsDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Advanced.FilterSmallEnds
			{
				StartFactor = dto.StartFactor,
				EndFactor = dto.EndFactor
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Parses a FilterData.FilterConfiguration JSON payload for "Remove Cases with Small Start or End".
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterSmallEndsDto FromSmallEndsConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Advanced.FilterSmallEnds();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterSmallEndsDto
			{
				StartFactor = filter.StartFactor,
				EndFactor = filter.EndFactor
			};
		}

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterSameDayActivitiesDto"/> to the JSON
		/// configuration string expected by
		/// <see cref="valdetor.Engine.FilterAndCalculator.Filter.Duration.FilterSameDayActivities"/>.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterSameDayActivitiesDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Duration.FilterSameDayActivities
			{
				RemoveFilter = dto.RemoveFilter
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Parses a FilterData.FilterConfiguration JSON payload for "Remove Activities on Same Day".
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterSameDayActivitiesDto FromSameDayActivitiesConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Duration.FilterSameDayActivities();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterSameDayActivitiesDto
			{
				RemoveFilter = filter.RemoveFilter
			};
		}

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterSameTimeActivitiesDto"/> to the JSON
		/// configuration string expected by
		/// <see cref="valdetor.Engine.FilterAndCalculator.Filter.Duration.FilterSameTimeActivities"/>.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterSameTimeActivitiesDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Duration.FilterSameTimeActivities
			{
				RemoveFilter = dto.RemoveFilter
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Parses a FilterData.FilterConfiguration JSON payload for "Remove Activities at Same Time".
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterSameTimeActivitiesDto FromSameTimeActivitiesConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Duration.FilterSameTimeActivities();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterSameTimeActivitiesDto
			{
				RemoveFilter = filter.RemoveFilter
			};
		}

		#endregion

		#region Overall Frequency filters - FilterEventAttributeSameAsCaseAttribute + FilterValueFrequency (session 15C)

		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterEventAttributeSameAsCaseAttributeDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Event.FilterEventAttributeSameAsCaseAttribute
			{
				CaseColumnName = dto.CaseColumnName,
				EventColumnName = dto.EventColumnName,
				KeepEventIfNull = dto.KeepEventIfNull
			};
			return filter.SaveSettingsToString();
		}

		public static Controllers.API.Filters.Dto.FilterEventAttributeSameAsCaseAttributeDto FromEventAttributeSameAsCaseAttributeConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Event.FilterEventAttributeSameAsCaseAttribute();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterEventAttributeSameAsCaseAttributeDto
			{
				CaseColumnName = filter.CaseColumnName ?? string.Empty,
				EventColumnName = filter.EventColumnName ?? string.Empty,
				KeepEventIfNull = filter.KeepEventIfNull
			};
		}

		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterValueFrequencyDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Frequency.FilterValueFrequency
			{
				ColumnName = dto.ColumnName,
				CompareMethod = dto.CompareMethod,
				CompareThreshold = dto.CompareThreshold,
				ThresholdType = dto.ThresholdType
			};
			return filter.SaveSettingsToString();
		}

		public static Controllers.API.Filters.Dto.FilterValueFrequencyDto FromValueFrequencyConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Frequency.FilterValueFrequency();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterValueFrequencyDto
			{
				ColumnName = filter.ColumnName ?? string.Empty,
				CompareMethod = filter.CompareMethod,
				CompareThreshold = filter.CompareThreshold,
				ThresholdType = filter.ThresholdType
			};
		}

		#endregion

		#region Overall Frequency filters - FilterRemoveDateOutliers (session 15D)

		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterRemoveDateOutliersDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Date.RemoveDateOutliers.FilterRemoveDateOutliers
			{
				FilterEvents = dto.FilterEvents,
				Method = dto.Method
			};
			return filter.SaveSettingsToString();
		}

		public static Controllers.API.Filters.Dto.FilterRemoveDateOutliersDto FromRemoveDateOutliersConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Date.RemoveDateOutliers.FilterRemoveDateOutliers();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterRemoveDateOutliersDto
			{
				FilterEvents = filter.FilterEvents,
				Method = filter.Method
			};
		}

		#endregion

		#region TimeSpan ↔ unit semantics

		/// <summary>
		/// Converts a value expressed in the given unit to a TimeSpan.
		/// Used for duration filters that accept MinDuration/MaxDuration with a DurationUnit.
		/// </summary>
		private static TimeSpan UnitToTimeSpan(double v, Engine.SuperMath.TimeSpanDurationTypeEnum u) =>
			u switch
			{
				Engine.SuperMath.TimeSpanDurationTypeEnum.Second => TimeSpan.FromSeconds(v),
				Engine.SuperMath.TimeSpanDurationTypeEnum.Minute => TimeSpan.FromMinutes(v),
				Engine.SuperMath.TimeSpanDurationTypeEnum.Hour => TimeSpan.FromHours(v),
				Engine.SuperMath.TimeSpanDurationTypeEnum.Day => TimeSpan.FromDays(v),
				Engine.SuperMath.TimeSpanDurationTypeEnum.Week => TimeSpan.FromDays(v * 7),
				Engine.SuperMath.TimeSpanDurationTypeEnum.Month => TimeSpan.FromDays(v * 30),
				Engine.SuperMath.TimeSpanDurationTypeEnum.Year => TimeSpan.FromDays(v * 365),
				_ => TimeSpan.FromHours(v)
			};

		/// <summary>
		/// Converts a TimeSpan to the given unit value for surfacing in DTOs.
		/// </summary>
		private static double TimeSpanToUnit(TimeSpan ts, Engine.SuperMath.TimeSpanDurationTypeEnum u) =>
			u switch
			{
				Engine.SuperMath.TimeSpanDurationTypeEnum.Second => ts.TotalSeconds,
				Engine.SuperMath.TimeSpanDurationTypeEnum.Minute => ts.TotalMinutes,
				Engine.SuperMath.TimeSpanDurationTypeEnum.Hour => ts.TotalHours,
				Engine.SuperMath.TimeSpanDurationTypeEnum.Day => ts.TotalDays,
				Engine.SuperMath.TimeSpanDurationTypeEnum.Week => ts.TotalDays / 7,
				Engine.SuperMath.TimeSpanDurationTypeEnum.Month => ts.TotalDays / 30,
				Engine.SuperMath.TimeSpanDurationTypeEnum.Year => ts.TotalDays / 365,
				_ => ts.TotalHours
			};

		#endregion

		#region Text filters (session 15)

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterSuperTextDto"/> into the V3 configuration JSON
		/// that <see cref="valdetor.Engine.FilterAndCalculator.Filter.Text.FilterSuperText"/> expects.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterSuperTextDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Text.FilterSuperText
			{
				SearchText = dto.SearchText,
				SearchSource = dto.SearchSource,
				FilterType = dto.FilterType,
				CaseSensitive = dto.CaseSensitive,
				RemoveFilter = dto.RemoveFilter
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Parses a FilterData.FilterConfiguration JSON payload into a <see cref="Controllers.API.Filters.Dto.FilterSuperTextDto"/>.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterSuperTextDto FromSuperTextConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Text.FilterSuperText();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterSuperTextDto
			{
				SearchText = filter.SearchText ?? string.Empty,
				SearchSource = filter.SearchSource,
				FilterType = filter.FilterType,
				CaseSensitive = filter.CaseSensitive,
				RemoveFilter = filter.RemoveFilter
			};
		}

		#endregion

		#region Advanced filters (session 15)

		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterDebugDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Advanced.FilterDebug
			{
				ExecutionSeconds = dto.ExecutionSeconds,
				HasError = dto.HasError,
				ErrorMessage = dto.ErrorMessage,
				HasWarning = dto.HasWarning,
				WarningMessage = dto.WarningMessage
			};
			return filter.SaveSettingsToString();
		}

		public static Controllers.API.Filters.Dto.FilterDebugDto FromDebugConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Advanced.FilterDebug();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterDebugDto
			{
				ExecutionSeconds = filter.ExecutionSeconds,
				HasError = filter.HasError,
				ErrorMessage = filter.ErrorMessage,
				HasWarning = filter.HasWarning,
				WarningMessage = filter.WarningMessage
			};
		}

		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterDuplicatesDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Advanced.FilterDuplicates
			{
				ColumnNames = dto.ColumnNames
			};
			return filter.SaveSettingsToString();
		}

		public static Controllers.API.Filters.Dto.FilterDuplicatesDto FromDuplicatesConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Advanced.FilterDuplicates();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterDuplicatesDto
			{
				ColumnNames = filter.ColumnNames ?? Array.Empty<string>()
			};
		}

		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterRangesDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			// The engine stores LowerRangePercent/UpperRangePercent as 0-1 fractions, while the DTO
			// exposes 0-100 user-facing values, so the mapper divides by 100 when persisting.
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Advanced.FilterRanges
			{
				LowerRangePercent = dto.LowerRangePercent / 100.0,
				UpperRangePercent = dto.UpperRangePercent / 100.0,
				ERangeType = dto.RangeType
			};
			return filter.SaveSettingsToString();
		}

		public static Controllers.API.Filters.Dto.FilterRangesDto FromRangesConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Advanced.FilterRanges();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			// Engine stores 0-1 fractions; DTO surfaces 0-100 user-facing values.
			return new Controllers.API.Filters.Dto.FilterRangesDto
			{
				LowerRangePercent = filter.LowerRangePercent * 100.0,
				UpperRangePercent = filter.UpperRangePercent * 100.0,
				RangeType = filter.ERangeType
			};
		}

		#endregion

		#region Case filters (session 15)

		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterCasesNotMatchingEventAttributesDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Case.FilterCasesNotMatchingEventAttributes
			{
				EventColumnName = dto.EventColumnName,
				Activity1 = dto.Activity1,
				Activity2 = dto.Activity2
			};
			return filter.SaveSettingsToString();
		}

		public static Controllers.API.Filters.Dto.FilterCasesNotMatchingEventAttributesDto FromCasesNotMatchingEventAttributesConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Case.FilterCasesNotMatchingEventAttributes();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterCasesNotMatchingEventAttributesDto
			{
				EventColumnName = filter.EventColumnName ?? string.Empty,
				Activity1 = filter.Activity1 ?? string.Empty,
				Activity2 = filter.Activity2 ?? string.Empty
			};
		}

		#endregion

		#region Event filters (session 15)

		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterEventDateRangeDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Event.FilterDateRange
			{
				StartDate = dto.StartDate ?? DateTime.MinValue,
				EndDate = dto.EndDate ?? DateTime.MaxValue,
				FilterType = dto.FilterType,
				ActivityName = dto.ActivityName ?? string.Empty,
				RemoveFilter = dto.RemoveFilter
			};
			return filter.SaveSettingsToString();
		}

		public static Controllers.API.Filters.Dto.FilterEventDateRangeDto FromEventDateRangeConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Event.FilterDateRange();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterEventDateRangeDto
			{
				StartDate = filter.StartDate,
				EndDate = filter.EndDate,
				FilterType = filter.FilterType,
				ActivityName = filter.ActivityName,
				RemoveFilter = filter.RemoveFilter
			};
		}

		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterEndsWithDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Event.FilterEndsWith
			{
				ColumnName = dto.ColumnName,
				ColumnValues = dto.ColumnValues,
				RemoveFilter = dto.RemoveFilter
			};
			return filter.SaveSettingsToString();
		}

		public static Controllers.API.Filters.Dto.FilterEndsWithDto FromEndsWithConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Event.FilterEndsWith();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterEndsWithDto
			{
				ColumnName = filter.ColumnName ?? string.Empty,
				ColumnValues = filter.ColumnValues ?? Array.Empty<string>(),
				RemoveFilter = filter.RemoveFilter
			};
		}

		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterStartsWithDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Event.FilterStartsWith
			{
				ColumnName = dto.ColumnName,
				ColumnValues = dto.ColumnValues,
				RemoveFilter = dto.RemoveFilter
			};
			return filter.SaveSettingsToString();
		}

		public static Controllers.API.Filters.Dto.FilterStartsWithDto FromStartsWithConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Event.FilterStartsWith();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterStartsWithDto
			{
				ColumnName = filter.ColumnName ?? string.Empty,
				ColumnValues = filter.ColumnValues?.ToArray() ?? Array.Empty<string>(),
				RemoveFilter = filter.RemoveFilter
			};
		}

		#endregion

		#region Variant filters (session 15)

		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterSelectedVariantsDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Variant.FilterSelectedVariants
			{
				VariantNames = dto.VariantNames
			};
			return filter.SaveSettingsToString();
		}

		public static Controllers.API.Filters.Dto.FilterSelectedVariantsDto FromSelectedVariantsConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Variant.FilterSelectedVariants();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterSelectedVariantsDto
			{
				VariantNames = filter.VariantNames ?? Array.Empty<string>()
			};
		}

		#endregion

		#region Event filters (session 16A)

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterEventCountPerCaseDto"/> to the JSON
		/// configuration string expected by
		/// <see cref="valdetor.Engine.FilterAndCalculator.Filter.Event.FilterEventCountPerCase"/>.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterEventCountPerCaseDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Event.FilterEventCountPerCase
			{
				MinCount = dto.MinCount,
				MaxCount = dto.MaxCount
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Parses a FilterData.FilterConfiguration JSON payload into a
		/// <see cref="Controllers.API.Filters.Dto.FilterEventCountPerCaseDto"/>.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterEventCountPerCaseDto FromEventCountPerCaseConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Event.FilterEventCountPerCase();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterEventCountPerCaseDto
			{
				MinCount = filter.MinCount,
				MaxCount = filter.MaxCount
			};
		}

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterEventsBeforeOrAfterActivityDto"/> to the JSON
		/// configuration string expected by
		/// <see cref="valdetor.Engine.FilterAndCalculator.Filter.Event.FilterEventsBeforeOrAfterActivity"/>.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterEventsBeforeOrAfterActivityDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Event.FilterEventsBeforeOrAfterActivity
			{
				ActivityName = dto.ActivityName,
				ActivityName2 = dto.ActivityName2,
				BeforeOrAfterSelection = dto.BeforeOrAfterSelection,
				RemoveEvents = dto.RemoveEvents
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Parses a FilterData.FilterConfiguration JSON payload into a
		/// <see cref="Controllers.API.Filters.Dto.FilterEventsBeforeOrAfterActivityDto"/>.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterEventsBeforeOrAfterActivityDto FromEventsBeforeOrAfterActivityConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Event.FilterEventsBeforeOrAfterActivity();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterEventsBeforeOrAfterActivityDto
			{
				ActivityName = filter.ActivityName ?? string.Empty,
				ActivityName2 = filter.ActivityName2,
				BeforeOrAfterSelection = filter.BeforeOrAfterSelection,
				RemoveEvents = filter.RemoveEvents
			};
		}

		#endregion

		#region Overall Frequency filters - FilterCaseDuration + FilterTopVariants (session 16B)

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterCaseDurationDto"/> to the JSON configuration
		/// string expected by <see cref="valdetor.Engine.FilterAndCalculator.Filter.Duration.FilterCaseDuration"/>.
		/// The DurationUnit field controls the semantic of MinDuration/MaxDuration — they are converted to
		/// engine TimeSpan values before being passed to the engine filter.
		/// A MaxDuration of <see cref="double.MaxValue"/> is treated as "no maximum" and mapped to
		/// <see cref="TimeSpan.MaxValue"/>.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterCaseDurationDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Duration.FilterCaseDuration
			{
				MinTimeSpan = UnitToTimeSpan(dto.MinDuration, dto.DurationUnit),
				MaxTimeSpan = dto.MaxDuration == double.MaxValue
					? TimeSpan.MaxValue
					: UnitToTimeSpan(dto.MaxDuration, dto.DurationUnit),
				UseWorkingCalendar = dto.UseWorkingCalendar,
				RemoveFilter = dto.RemoveFilter
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Parses a FilterData.FilterConfiguration JSON payload into a
		/// <see cref="Controllers.API.Filters.Dto.FilterCaseDurationDto"/>. Surfaces durations in Hours.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterCaseDurationDto FromCaseDurationConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Duration.FilterCaseDuration();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterCaseDurationDto
			{
				MinDuration = TimeSpanToUnit(filter.MinTimeSpan, Engine.SuperMath.TimeSpanDurationTypeEnum.Hour),
				MaxDuration = filter.MaxTimeSpan == TimeSpan.MaxValue
					? double.MaxValue
					: TimeSpanToUnit(filter.MaxTimeSpan, Engine.SuperMath.TimeSpanDurationTypeEnum.Hour),
				DurationUnit = Engine.SuperMath.TimeSpanDurationTypeEnum.Hour,
				UseWorkingCalendar = filter.UseWorkingCalendar,
				RemoveFilter = filter.RemoveFilter
			};
		}

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterTopVariantsDto"/> to the JSON configuration
		/// string expected by <see cref="valdetor.Engine.FilterAndCalculator.Filter.Variant.FilterTopVariants"/>.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterTopVariantsDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Variant.FilterTopVariants
			{
				FilterMode = dto.FilterMode,
				ThresholdValue = dto.ThresholdValue,
				RemoveFilter = dto.RemoveFilter
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Parses a FilterData.FilterConfiguration JSON payload into a
		/// <see cref="Controllers.API.Filters.Dto.FilterTopVariantsDto"/>.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterTopVariantsDto FromTopVariantsConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Variant.FilterTopVariants();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterTopVariantsDto
			{
				FilterMode = filter.FilterMode ?? FilterTopVariantsModeEnum.VariantCount,
				ThresholdValue = filter.ThresholdValue,
				RemoveFilter = filter.RemoveFilter
			};
		}

		#endregion

		#region Time filters (session 16C)

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterDeadlineDto"/> to the JSON configuration
		/// string expected by <see cref="valdetor.Engine.FilterAndCalculator.Filter.Time.FilterDeadline"/>.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterDeadlineDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Time.FilterDeadline
			{
				ActivityName = dto.ActivityName,
				AttributeTimeName = dto.AttributeTimeName,
				SearchType = dto.SearchType,
				RemoveFilter = dto.RemoveFilter
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Parses a FilterData.FilterConfiguration JSON payload into a
		/// <see cref="Controllers.API.Filters.Dto.FilterDeadlineDto"/>.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterDeadlineDto FromDeadlineConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Time.FilterDeadline();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterDeadlineDto
			{
				ActivityName = filter.ActivityName,
				AttributeTimeName = filter.AttributeTimeName,
				SearchType = filter.SearchType,
				RemoveFilter = filter.RemoveFilter
			};
		}

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterPeriodDto"/> to the JSON configuration
		/// string expected by
		/// <see cref="valdetor.Engine.FilterAndCalculator.Filter.Time.FilterPeriod"/>.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterPeriodDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Time.FilterPeriod
			{
				NumberOfPeriods = dto.NumberOfPeriods,
				PeriodType = dto.PeriodType,
				OnlyCompletedPeriods = dto.OnlyCompletedPeriods,
				RemoveFilter = dto.RemoveFilter,
				FilterType = dto.FilterType,
				ActivityName = dto.ActivityName ?? string.Empty
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Parses a FilterData.FilterConfiguration JSON payload into a
		/// <see cref="Controllers.API.Filters.Dto.FilterPeriodDto"/>.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterPeriodDto FromPeriodConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Time.FilterPeriod();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterPeriodDto
			{
				NumberOfPeriods = filter.NumberOfPeriods,
				PeriodType = filter.PeriodType,
				OnlyCompletedPeriods = filter.OnlyCompletedPeriods,
				RemoveFilter = filter.RemoveFilter,
				FilterType = filter.FilterType,
				ActivityName = filter.ActivityName
			};
		}

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterRemoveActivityIfSameDayDto"/> to the JSON
		/// configuration string expected by
		/// <see cref="valdetor.Engine.FilterAndCalculator.Filter.Time.FilterRemoveActivityIfSameDay"/>.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterRemoveActivityIfSameDayDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Time.FilterRemoveActivityIfSameDay
			{
				ActivityToRemove = dto.ActivityToRemove,
				ActivityToCompareTo = dto.ActivityToCompareTo
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Parses a FilterData.FilterConfiguration JSON payload into a
		/// <see cref="Controllers.API.Filters.Dto.FilterRemoveActivityIfSameDayDto"/>.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterRemoveActivityIfSameDayDto FromRemoveActivityIfSameDayConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Time.FilterRemoveActivityIfSameDay();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterRemoveActivityIfSameDayDto
			{
				ActivityToRemove = filter.ActivityToRemove ?? string.Empty,
				ActivityToCompareTo = filter.ActivityToCompareTo ?? string.Empty
			};
		}

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterRemoveActivityIfSimilarTimeDto"/> to the JSON
		/// configuration string expected by
		/// <see cref="valdetor.Engine.FilterAndCalculator.Filter.Time.FilterRemoveActivityIfSimilarTime"/>.
		/// The ThresholdValue is converted to a TimeSpan using the ThresholdUnit for storage; an unrecognised
		/// unit is treated as hours.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterRemoveActivityIfSimilarTimeDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Time.FilterRemoveActivityIfSimilarTime
			{
				ActivityToRemove = dto.ActivityToRemove,
				ActivityToCompareTo = dto.ActivityToCompareTo,
				DurationThreshold = UnitToTimeSpan(dto.ThresholdValue, dto.ThresholdUnit)
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Parses a FilterData.FilterConfiguration JSON payload into a
		/// <see cref="Controllers.API.Filters.Dto.FilterRemoveActivityIfSimilarTimeDto"/>. ThresholdValue
		/// is surfaced using Minutes as the unit.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterRemoveActivityIfSimilarTimeDto FromRemoveActivityIfSimilarTimeConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Time.FilterRemoveActivityIfSimilarTime();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterRemoveActivityIfSimilarTimeDto
			{
				ActivityToRemove = filter.ActivityToRemove ?? string.Empty,
				ActivityToCompareTo = filter.ActivityToCompareTo ?? string.Empty,
				ThresholdValue = TimeSpanToUnit(filter.DurationThreshold, Engine.SuperMath.TimeSpanDurationTypeEnum.Minute),
				ThresholdUnit = Engine.SuperMath.TimeSpanDurationTypeEnum.Minute
			};
		}

		#endregion

		#region Overall Frequency filters - case + event attribute + process specific (session 16D)

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterCaseAttributeDto"/> into the V3 configuration
		/// JSON that <see cref="valdetor.Engine.FilterAndCalculator.Filter.Case.FilterCaseAttribute"/> expects.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterCaseAttributeDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Case.FilterCaseAttribute
			{
				CaseColumnName = dto.CaseColumnName,
				CaseValue = UnwrapJsonElement(dto.CaseValue),
				KeepSelected = dto.KeepSelected
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Parses a FilterData.FilterConfiguration JSON payload into a
		/// <see cref="Controllers.API.Filters.Dto.FilterCaseAttributeDto"/>.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterCaseAttributeDto FromCaseAttributeConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Case.FilterCaseAttribute();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterCaseAttributeDto
			{
				CaseColumnName = filter.CaseColumnName ?? string.Empty,
				CaseValue = filter.CaseValue,
				KeepSelected = filter.KeepSelected
			};
		}

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterEventAttributeDto"/> into the V3 configuration
		/// JSON that <see cref="valdetor.Engine.FilterAndCalculator.Filter.Event.FilterEventAttribute"/> expects.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterEventAttributeDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Event.FilterEventAttribute
			{
				EventColumnName = dto.EventColumnName,
				EventValue = UnwrapJsonElement(dto.EventValue) ?? string.Empty,
				KeepSelected = dto.KeepSelected
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Parses a FilterData.FilterConfiguration JSON payload into a
		/// <see cref="Controllers.API.Filters.Dto.FilterEventAttributeDto"/>.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterEventAttributeDto FromEventAttributeConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Event.FilterEventAttribute();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterEventAttributeDto
			{
				EventColumnName = filter.EventColumnName ?? string.Empty,
				EventValue = filter.EventValue,
				KeepSelected = filter.KeepSelected
			};
		}

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterDiscountDateDto"/> into the V3
		/// configuration JSON that
		/// <see cref="valdetor.Engine.FilterAndCalculator.Filter.ProcessSpecific.AccountsPayable.FilterDiscountDate"/>
		/// expects.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterDiscountDateDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.ProcessSpecific.AccountsPayable.FilterDiscountDate
			{
				SearchType = dto.SearchType,
				RemoveFilter = dto.RemoveFilter
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Parses a FilterData.FilterConfiguration JSON payload into a
		/// <see cref="Controllers.API.Filters.Dto.FilterDiscountDateDto"/>.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterDiscountDateDto FromDiscountDateConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.ProcessSpecific.AccountsPayable.FilterDiscountDate();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterDiscountDateDto
			{
				SearchType = filter.SearchType,
				RemoveFilter = filter.RemoveFilter
			};
		}

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterDueDateDto"/> into the V3 configuration JSON
		/// that <see cref="valdetor.Engine.FilterAndCalculator.Filter.ProcessSpecific.AccountsPayable.FilterDueDate"/>
		/// expects.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterDueDateDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.ProcessSpecific.AccountsPayable.FilterDueDate
			{
				SearchType = dto.SearchType,
				RemoveFilter = dto.RemoveFilter
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Parses a FilterData.FilterConfiguration JSON payload into a
		/// <see cref="Controllers.API.Filters.Dto.FilterDueDateDto"/>.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterDueDateDto FromDueDateConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.ProcessSpecific.AccountsPayable.FilterDueDate();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterDueDateDto
			{
				SearchType = filter.SearchType,
				RemoveFilter = filter.RemoveFilter
			};
		}

		#endregion

		#region Overall Frequency filters - FilterPastMonths (session 16E)

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterPastMonthsDto"/> into the V3
		/// configuration JSON that
		/// <see cref="valdetor.Engine.FilterAndCalculator.Filter.Event.FilterPastMonths"/> expects.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterPastMonthsDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);

			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Event.FilterPastMonths
			{
				NumberOfMonths = dto.NumberOfMonths,
				OnlyCompletedMonths = dto.OnlyCompletedMonths,
				FilterType = dto.FilterType
			};
			return filter.SaveSettingsToString();
		}

		/// <summary>
		/// Parses a FilterData.FilterConfiguration JSON payload into a
		/// <see cref="Controllers.API.Filters.Dto.FilterPastMonthsDto"/>.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterPastMonthsDto FromPastMonthsConfiguration(string configuration)
		{
			var filter = new valdetor.Engine.FilterAndCalculator.Filter.Event.FilterPastMonths();
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				filter.LoadSettingsFromText(configuration);
			}

			return new Controllers.API.Filters.Dto.FilterPastMonthsDto
			{
				NumberOfMonths = filter.NumberOfMonths,
				OnlyCompletedMonths = filter.OnlyCompletedMonths,
				FilterType = filter.FilterType
			};
		}

		#endregion

		#region Nested filter lists - And / Or (session 16F)

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterAndDto"/> into the per-filter configuration
		/// JSON for a nested "And" filter list. The nested filter pipeline is wrapped as a single
		/// <c>FilterListSettings</c> property.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterAndDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);
			// The nested pipeline string is stored as a JSON string value, so it is escaped inside
			// the outer object rather than embedded as raw JSON. A null FilterListSettings is
			// written as null.
			return System.Text.Json.JsonSerializer.Serialize(new { FilterListSettings = dto.FilterListSettings });
		}

		/// <summary>
		/// Parses a FilterData.FilterConfiguration JSON payload into a
		/// <see cref="Controllers.API.Filters.Dto.FilterAndDto"/> by pulling out the
		/// <c>FilterListSettings</c> property.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterAndDto FromAndConfiguration(string configuration)
		{
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				try
				{
					// This parse throws for text that is not JSON. The catch below turns that into
					// the raw-pipeline fallback.
					using var document = System.Text.Json.JsonDocument.Parse(configuration);
					if (document.RootElement.TryGetProperty("FilterListSettings", out var pipelineElement))
					{
						return new Controllers.API.Filters.Dto.FilterAndDto
						{
							FilterListSettings = pipelineElement.GetString() ?? string.Empty
						};
					}
				}
				catch
				{
					// Fall through to raw-pipeline path when inner config isn't JSON.
				}
			}

			// This is reached for blank input, for non-JSON input, and for JSON without
			// FilterListSettings. In each case the configuration is passed through as it is, so a
			// null configuration gives a null FilterListSettings.
			return new Controllers.API.Filters.Dto.FilterAndDto
			{
				FilterListSettings = configuration
			};
		}

		/// <summary>
		/// Converts a <see cref="Controllers.API.Filters.Dto.FilterOrDto"/> into the per-filter configuration
		/// JSON for a nested "Or" filter list. Same
		/// wrapping pattern as <see cref="ToConfiguration(Controllers.API.Filters.Dto.FilterAndDto)"/>.
		/// </summary>
		public static string ToConfiguration(Controllers.API.Filters.Dto.FilterOrDto dto)
		{
			ArgumentNullException.ThrowIfNull(dto);
			// The wrapping is identical to the And filter, so And and Or configurations can be
			// told apart only by the filter type that stores them.
			return System.Text.Json.JsonSerializer.Serialize(new { FilterListSettings = dto.FilterListSettings });
		}

		/// <summary>
		/// Parses a FilterData.FilterConfiguration JSON payload into a
		/// <see cref="Controllers.API.Filters.Dto.FilterOrDto"/>.
		/// </summary>
		public static Controllers.API.Filters.Dto.FilterOrDto FromOrConfiguration(string configuration)
		{
			if (!string.IsNullOrWhiteSpace(configuration))
			{
				try
				{
					using var document = System.Text.Json.JsonDocument.Parse(configuration);
					// This parse uses the same fallback rules as FromAndConfiguration: non-JSON
					// text or a non-string property falls back to the raw configuration.
					if (document.RootElement.TryGetProperty("FilterListSettings", out var pipelineElement))
					{
						return new Controllers.API.Filters.Dto.FilterOrDto
						{
							FilterListSettings = pipelineElement.GetString() ?? string.Empty
						};
					}
				}
				catch
				{
					// Fall through to raw-pipeline path.
				}
			}

			// Blank, non-JSON or unwrapped input is returned unchanged as the pipeline text.
			return new Controllers.API.Filters.Dto.FilterOrDto
			{
				FilterListSettings = configuration
			};
		}

		#endregion
	}
}
