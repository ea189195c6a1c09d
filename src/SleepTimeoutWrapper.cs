/*
 * Delays restoring the system sleep timeout. SetSystemSetting starts a 15-second countdown only
 * while NeverSleep is active, UpdateSystemSetting restores the system setting once the countdown
 * has passed, and SetNeverSleep cancels any countdown.
 */
using UnityEngine;

public static class SleepTimeoutWrapper
{
	public static void UpdateSystemSetting() {
		if(IsTest) {
			float curSec = Time.time - TestSec;
			if(15f < curSec) {
				IsTest = false;
				Screen.sleepTimeout = SleepTimeout.SystemSetting;
			}
		}
	}
	public static float TestSec;	
	public static bool IsTest = false;
	public static void SetSystemSetting() {
		if(Screen.sleepTimeout == SleepTimeout.NeverSleep && !IsTest) { // 15초 테스트 모드.
			IsTest = true;
			TestSec = Time.time;
		}
	}
	public static void SetNeverSleep() {
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		IsTest = false;
	}
}
