/*
 * Shows a permission notice built from localized text, with one row per permission, and calls a
 * supplied action once when the player confirms. Show creates the page from a prefab. Awake, which
 * runs inside AddComponent, binds the child widgets by path and fills the rows before Show stores
 * the prefab and the action. Confirming unloads unused assets, destroys the page and invokes the
 * action, and destroying the page removes the button listener and clears the widget fields.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using PSupport;
using PSupport.Audio;
using PSupport.LoadSystem;

using XLua;
public class Page_Permission : MonoBehaviour 
{
    public GameObject mResourceObj = null;
    public GameObject mUIShowObj = null;

    System.Action m_OnClose;

    /// <summary>
    ///自动生成的变量和回调函数 
    /// </summary>
    
	public Text                                    Txt_Title;
	public Transform                               Tran_Content;
	public Transform                               Tran_List;
	public Transform                               Tran_Item;
	public Button                                  Btn_Confirm;
    public Text                                     Txt_Sure;
    #region auto generation func

    /// <summary>
    /// 静态入口方法
    /// </summary>
    /// <param name="onClose"></param>
    public static void Show(System.Action onClose)
    {
        GameObject resGO = Resources.Load("local/ui/Page_Permission") as GameObject;
        GameObject clone = Instantiate(resGO);
        Page_Permission script = clone.AddComponent<Page_Permission>();
        script.mResourceObj = resGO;
        // These assignments happen after Awake has already built the rows, which works because
        // both fields are read only when the page closes.
        script.m_OnClose = onClose;
    }

    void Awake()
    {
        mUIShowObj = gameObject;
        OnAutoLoadedUIObj();
    }

    public void OnDestroy()
    {
        OnAutoRelease();
    }
    


    /// <summary>
    /// 加载完成界面时
    /// </summary>
    public void OnLoadedUIObj()
    {
        Btn_Confirm.onClick.AddListener(OnConfirmClick);
        Txt_Title.text = LocalTextAsset.Instance.GetValue("permission_title");
        Txt_Sure.text = LocalTextAsset.Instance.GetValue("permission_sure");
		
        // The count comes from the text table, and int.Parse throws if it is not a whole number. A
        // count of 0 leaves the list empty.
        int count = int.Parse(LocalTextAsset.Instance.GetValue("permission_count"));
        for(int i = 0;i<count;++i)
        {
            GameObject ob_item = Instantiate(Tran_Item.gameObject);
            // SetParent keeps the world transform, so position, scale and rotation are reset
            // relative to the new parent afterwards.
            ob_item.transform.SetParent(Tran_List);
            ob_item.transform.localPosition = Vector3.zero;
            ob_item.transform.localScale = Vector3.one;
            ob_item.transform.localRotation = Quaternion.identity;

            Image item_icon = ob_item.transform.Find("icon").GetComponent<Image>();
			Text item_title = ob_item.transform.Find("title").GetComponent<Text>();
			Text item_content1 = ob_item.transform.Find("content1").GetComponent<Text>();
			Text item_content2 = ob_item.transform.Find("content2").GetComponent<Text>();

            // Keys are numbered from 1, so with a count of 3 the rows use icon, title and content
            // entries 1, 2 and 3.
            item_icon.sprite = Resources.Load<Sprite>(string.Format("artlocal/pagechooseres/permission_icon_{0}#M#H",i+1));
            item_icon.SetNativeSize();

            item_title.text = LocalTextAsset.Instance.GetValue(string.Format("permission_title_{0}", i+ 1));
            item_content1.text = LocalTextAsset.Instance.GetValue(string.Format("permission_content{0}_1",i+1));
            item_content2.text = LocalTextAsset.Instance.GetValue(string.Format("permission_content{0}_2",i+1));

            // Each clone is activated separately, and the template row itself is left unchanged.
            ob_item.SetActive(true);
        }


	}

	

    /// <summary>
    /// 释放界面时
    /// </summary>
    public void OnRelease()
    {
        Btn_Confirm.onClick.RemoveListener(OnConfirmClick);
    }

	

    /// <summary>
    /// 刷新界面时
    /// </summary>
    public void refresh()
    {

    }
  
    private void OnConfirmClick()
    {
        CloseUI();

    }

    private void CloseUI()
    {
        if (mResourceObj != null)
        {
            // A prefab can't be unloaded on its own: drop the reference and let unused assets go.
            mResourceObj = null;
            Resources.UnloadUnusedAssets();
        }

        Destroy(gameObject);
        if (m_OnClose != null)
        {
            //这两步是为了保留onClose可被调用且关闭UI时onClose已清零
            System.Action oldOnClose = m_OnClose;
            m_OnClose = null;
            oldOnClose();
        }
	}


    

    //--------------------------------------------------------------------------------
    //此区域内为自动引用常规
    //请勿进行界面文件引用相关操作
    //如有问题请联系UI策划
    //--------------------------------------------------------------------------------
    /// <summary>
    /// 自动加载初始化UI对象
    /// </summary>
    public void OnAutoLoadedUIObj()
    {
		// Paths are relative to the page root. A missing child makes Find return null, and
		// GetComponent then throws.
		Txt_Title = mUIShowObj.transform.Find("Txt_Title").GetComponent<Text>();
		Tran_Content = mUIShowObj.transform.Find("Tran_Content").GetComponent<Transform>();
		Tran_List = mUIShowObj.transform.Find("Tran_Content/Tran_List").GetComponent<Transform>();
		Tran_Item = mUIShowObj.transform.Find("Tran_Content/Tran_Item").GetComponent<Transform>();
		Btn_Confirm = mUIShowObj.transform.Find("Btn_Confirm").GetComponent<Button>();
		Txt_Sure = mUIShowObj.transform.Find("Btn_Confirm/Txt_Sure").GetComponent<Text>();

        OnLoadedUIObj();
    }

    /// <summary>
    /// 释放绑定的关联UI对象
    /// </summary>
    public void OnAutoRelease()
    {
        // Removes the confirm listener before the button field is cleared. This runs from
        // OnDestroy.
        OnRelease();
		Txt_Title = null;
		Tran_Content = null;
		Tran_List = null;
		Tran_Item = null;
		Btn_Confirm = null;
		Txt_Sure = null;
    }


    #endregion
}
