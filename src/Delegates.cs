using UnityEngine;

public delegate void GenericCB();
public delegate void InitCB(GameObject content);
/// <summary>
/// False keeps the popup open.
/// </summary>
public delegate bool ConfirmCB(GameObject content);
public delegate bool ExtraCB(string id);
public delegate bool WizardFormCB(string value);
public delegate void PurchaseCB(string tabTitle, int bought);
public delegate void ReportSubCB(int type);
public delegate void MembersCB(int count);
public delegate void APICB(GeneralResult res, APIRetType ret);
public delegate void AvatarCB(string id);
/// <summary>
/// award &lt;= 0: the video was skipped or none was shown.
/// </summary>
public delegate void TapsellCB(int award);
/// <summary>
/// result[0] is the Texture2D; empty on failure.
/// </summary>
public delegate void ImageCB(object[] result);

public enum APIRetType {
	Success,
	Error
}

public class SimpleResult : GeneralResult {
	public object result;
}

public enum achievementType {
	ONCE = 1,
	LEVEL = 2
}

/// <summary>
/// BY: the user blocked the profile's owner; FROM: the owner blocked the user.
/// </summary>
public enum BlockStatus {
	NO = 0,
	BY = 1,
	FROM = 2,
	BOTH = 3
}

/// <summary>
/// ARSD: already friends; RQT: requested, waiting.
/// </summary>
public enum FriendshipStatus {
	NO = -1,
	ARSD = 1,
	RQT = 2
}

namespace Pagination {
	public delegate void ClickCB(int page);
}

namespace Generic.Tabs {
	public delegate void ClickCB(string newTab, string oldTab);
}
