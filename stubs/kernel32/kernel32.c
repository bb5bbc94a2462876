/*
 * Stand-in for the Windows kernel32.dll time-zone functions that the agent's NativeMethods calls
 * (GetTimeZoneInformation, SystemTimeToTzSpecificLocalTime), built as libkernel32.so and mapped
 * for Mono by the dllmap in Microsoft.MetadirectoryServices.ERP.dll.config.
 */
#include <stdint.h>
#include <string.h>
#include <time.h>

typedef struct {
	uint16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
} SYSTEMTIME;

typedef struct {
	int32_t Bias;
	uint16_t StandardName[32];
	SYSTEMTIME StandardDate;
	int32_t StandardBias;
	uint16_t DaylightName[32];
	SYSTEMTIME DaylightDate;
	int32_t DaylightBias;
} TIME_ZONE_INFORMATION;

#define TIME_ZONE_ID_UNKNOWN 0
#define TIME_ZONE_ID_STANDARD 1
#define TIME_ZONE_ID_DAYLIGHT 2

/* Days since 1970-01-01 of a proleptic Gregorian date. */
static int64_t days_from_civil(int64_t y, int m, int d)
{
	y -= m <= 2;
	int64_t era = (y >= 0 ? y : y - 399) / 400;
	int64_t yoe = y - era * 400;
	int64_t doy = (153 * (m + (m > 2 ? -3 : 9)) + 2) / 5 + d - 1;
	int64_t doe = yoe * 365 + yoe / 4 - yoe / 100 + doy;
	return era * 146097 + doe - 719468;
}

static int days_in_month(int y, int m)
{
	return (int)(days_from_civil(m == 12 ? y + 1 : y, m == 12 ? 1 : m + 1, 1) - days_from_civil(y, m, 1));
}

/* Minutes since 1970 of the transition a rule gives for a year: the wDay-th (5 = last) wDayOfWeek of
 * wMonth at wHour:wMinute, or the fixed date when wYear is set. */
static int64_t rule_minutes(const SYSTEMTIME *r, int year)
{
	int day = r->wDay;
	if (r->wYear == 0) {
		/* 1970-01-01 was a Thursday (4). */
		int first_dow = (int)(((days_from_civil(year, r->wMonth, 1) % 7) + 11) % 7);
		day = 1 + (r->wDayOfWeek - first_dow + 7) % 7 + (r->wDay - 1) * 7;
		while (day > days_in_month(year, r->wMonth))
			day -= 7;
	}
	return (days_from_civil(year, r->wMonth, day) * 24 + r->wHour) * 60 + r->wMinute;
}

static void fill_name(uint16_t *dst, const char *src)
{
	int i;
	for (i = 0; i < 31 && src[i]; i++)
		dst[i] = (unsigned char)src[i];
	dst[i] = 0;
}

/* The rule of the transition to a tm_isdst of `to` during the year of `start`, searched hour by hour
 * and given in the local time before the transition. Returns 0 if there is none. */
static int find_transition(time_t start, int to, SYSTEMTIME *rule, int32_t *bias)
{
	struct tm before, after;
	time_t t;
	for (t = start; t < start + 366 * 86400; t += 3600) {
		localtime_r(&t, &before);
		time_t next = t + 3600;
		localtime_r(&next, &after);
		if (before.tm_isdst != to && after.tm_isdst == to) {
			/* The clock before the transition, one hour on. */
			time_t wall = t + before.tm_gmtoff + 3600;
			struct tm w;
			gmtime_r(&wall, &w);
			memset(rule, 0, sizeof(*rule));
			rule->wMonth = (uint16_t)(w.tm_mon + 1);
			rule->wDayOfWeek = (uint16_t)w.tm_wday;
			rule->wDay = (uint16_t)(w.tm_mday + 7 > days_in_month(w.tm_year + 1900, w.tm_mon + 1) ? 5 : (w.tm_mday - 1) / 7 + 1);
			rule->wHour = (uint16_t)w.tm_hour;
			rule->wMinute = (uint16_t)w.tm_min;
			*bias = (int32_t)((before.tm_gmtoff - after.tm_gmtoff) / 60);
			return 1;
		}
	}
	return 0;
}

/* The machine's zone (TZ or /etc/localtime), its daylight rule read off this year's transitions. */
uint32_t GetTimeZoneInformation(TIME_ZONE_INFORMATION *tzi)
{
	time_t now = time(NULL), jan;
	struct tm tm_now, tm_jan;
	int32_t back;
	localtime_r(&now, &tm_now);
	tm_jan = tm_now;
	tm_jan.tm_mon = 0;
	tm_jan.tm_mday = 1;
	tm_jan.tm_hour = 0;
	tm_jan.tm_min = 0;
	tm_jan.tm_sec = 0;
	tm_jan.tm_isdst = -1;
	jan = mktime(&tm_jan);

	memset(tzi, 0, sizeof(*tzi));
	tzset();
	tzi->Bias = (int32_t)(timezone / 60);
	fill_name(tzi->StandardName, tzname[0]);
	fill_name(tzi->DaylightName, tzname[1]);
	if (!find_transition(jan, 1, &tzi->DaylightDate, &tzi->DaylightBias) || !find_transition(jan, 0, &tzi->StandardDate, &back)) {
		memset(&tzi->DaylightDate, 0, sizeof(SYSTEMTIME));
		memset(&tzi->StandardDate, 0, sizeof(SYSTEMTIME));
		tzi->DaylightBias = 0;
		return TIME_ZONE_ID_UNKNOWN;
	}
	return tm_now.tm_isdst > 0 ? TIME_ZONE_ID_DAYLIGHT : TIME_ZONE_ID_STANDARD;
}

/* UTC to the zone's local time: Bias plus StandardBias, or DaylightBias between the DaylightDate
 * rule (in standard time) and the StandardDate rule (in daylight time). */
int SystemTimeToTzSpecificLocalTime(const TIME_ZONE_INFORMATION *tz, const SYSTEMTIME *utc, SYSTEMTIME *local)
{
	int64_t days, t, bias = tz->Bias + tz->StandardBias;
	int64_t secs;
	time_t tt;
	struct tm w;

	days = days_from_civil(utc->wYear, utc->wMonth, utc->wDay);
	t = (days * 24 + utc->wHour) * 60 + utc->wMinute;
	if (tz->DaylightDate.wMonth != 0 && tz->StandardDate.wMonth != 0) {
		int64_t start = rule_minutes(&tz->DaylightDate, utc->wYear) + tz->Bias + tz->StandardBias;
		int64_t end = rule_minutes(&tz->StandardDate, utc->wYear) + tz->Bias + tz->DaylightBias;
		int daylight = start < end ? (t >= start && t < end) : (t >= start || t < end);
		if (daylight)
			bias = tz->Bias + tz->DaylightBias;
	}
	t -= bias;

	secs = t * 60;
	tt = (time_t)secs;
	gmtime_r(&tt, &w);
	local->wYear = (uint16_t)(w.tm_year + 1900);
	local->wMonth = (uint16_t)(w.tm_mon + 1);
	local->wDayOfWeek = (uint16_t)w.tm_wday;
	local->wDay = (uint16_t)w.tm_mday;
	local->wHour = (uint16_t)w.tm_hour;
	local->wMinute = (uint16_t)w.tm_min;
	local->wSecond = utc->wSecond;
	local->wMilliseconds = utc->wMilliseconds;
	return 1;
}
