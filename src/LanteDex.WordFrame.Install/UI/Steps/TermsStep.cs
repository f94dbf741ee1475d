/*
 * Shows a terms-of-use text in one installer step and lets the user go forward only after ticking
 * the agreement box. Initialize fills the text box, puts focus on the check box and shows the Back
 * and Next buttons on the owning form, enabling Next only when the box is already ticked. The
 * CheckedChanged handler repeats that same choice each time the box changes. ValidateInstallData
 * reports the box state as the step's validity, and SaveInstallData only writes a trace line, so
 * agreeing leaves no data in the workflow action. The check box is the one piece of state that
 * Initialize, the handler and validation all read.
 */
using System;
using System.Windows.Forms;
using LanteDex.WordFrame.Install.UI.Controls;

namespace LanteDex.WordFrame.Install.UI.Steps
{
  /// <summary>
  /// Terms of use step.
  /// </summary>
  internal partial class TermsStep : StepControl
  {
    /// <summary>
    /// Verbatim string shown as-is in the text box. Each doubled quote inside it stands for one
    /// quote character. Its paragraph breaks are the raw line endings of this source file, and a
    /// multiline TextBox shows them as separate lines only when those endings are CR LF. Being
    /// const, the text is compiled into the assembly, so no file or resource has to be read to show
    /// it.
    /// </summary>
    private const string terms = @"These Terms of Service apply to the executable code version of WordFrame Integra software and its add-on software packages. Each of WordFrame's distributed software packages may or may not include source code. If the source code is included, it could be distributed under different licenses, explicitly defined in the package information file. 

1. Your relationship with LanteDex / WordFrame
  1.1 Your use of LanteDex / WordFrame’s products, software, services and web sites (referred to collectively as the “Services” in this document) is subject to the terms of a legal agreement between you and LanteDex / WordFrame. “LanteDex / WordFrame” means LanteDex LLC., whose principal place of business is at PO Box 1000, Springfield, ST 00000, United States. This document explains how the agreement is made up, and sets out some of the terms of that agreement.
  1.2 Unless otherwise agreed in writing with LanteDex / WordFrame, your agreement with LanteDex / WordFrame will always include, at a minimum, the terms and conditions set out in this document. These are referred to below as the “Universal Terms”. Open source software licenses for WordFrame Integra packages source code constitute separate written agreements. To the limited extent that the open source software licenses expressly supersede these Universal Terms, the open source licenses govern your agreement with LanteDex / WordFrame for the use of WordFrame Integra or specific included software packages and components of  WordFrame Integra.
  1.3 Your agreement with LanteDex / WordFrame will also include the the terms set forth in Appendix A to this document and terms of any Legal Notices applicable to the Services, in addition to the Universal Terms. All of these are referred to below as the “Additional Terms”. Where Additional Terms apply to a Service, these will be accessible for you to read either within, or through your use of, that Service.
  1.4 The Universal Terms, together with the Additional Terms, form a legally binding agreement between you and LanteDex / WordFrame in relation to your use of the Services. It is important that you take the time to read them carefully. Collectively, this legal agreement is referred to below as the “Terms”.
  1.5 If there is any contradiction between what the Additional Terms say and what the Universal Terms say, then the Additional Terms shall take precedence in relation to that Service.

2. Accepting the Terms
  2.1 In order to use the Services, you must first agree to the Terms. You may not use the Services if you do not accept the Terms.
  2.2 You can accept the Terms by:
    (A) clicking to accept or agree to the Terms, where this option is made available to you by LanteDex / WordFrame in the user interface for any Service; or
    (B) by actually using the Services. In this case, you understand and agree that LanteDex / WordFrame will treat your use of the Services as acceptance of the Terms from that point onwards.

3. Language of the Terms
  3.1 Where LanteDex / WordFrame has provided you with a translation of the English language version of the Terms, then you agree that the translation is provided for your convenience only and that the English language versions of the Terms will govern your relationship with LanteDex / WordFrame.
  3.2 If there is any contradiction between what the English language version of the Terms says and what a translation says, then the English language version shall take precedence.

4. Provision of the Services by LanteDex / WordFrame
  4.1 LanteDex / WordFrame has subsidiaries and affiliated legal entities around the world (“Subsidiaries and Affiliates”). Sometimes, these companies will be providing the Services to you on behalf of LanteDex / WordFrame itself. You acknowledge and agree that Subsidiaries and Affiliates will be entitled to provide the Services to you.
  4.2 LanteDex / WordFrame is constantly innovating in order to provide the best possible experience for its users. You acknowledge and agree that the form and nature of the Services which LanteDex / WordFrame provides may change from time to time without prior notice to you.
  4.3 As part of this continuing innovation, you acknowledge and agree that LanteDex / WordFrame may stop (permanently or temporarily) providing the Services (or any features within the Services) to you or to users generally at LanteDex / WordFrame’s sole discretion, without prior notice to you. You may stop using the Services at any time. You do not need to specifically inform LanteDex / WordFrame when you stop using the Services.
  4.4 You acknowledge and agree that if LanteDex / WordFrame disables access to your account, you may be prevented from accessing the Services, your account details or any files or other content which is contained in your account.

5. Use of the Services by you
  5.1 You agree to use the Services only for purposes that are permitted by (a) the Terms and (b) any applicable law, regulation or generally accepted practices or guidelines in the relevant jurisdictions (including any laws regarding the export of data or software to and from the United States or other relevant countries).
  5.2 You agree that you will not engage in any activity that interferes with or disrupts the Services (or the servers and networks which are connected to the Services).
  5.3 Unless you have been specifically permitted to do so in a separate agreement with LanteDex / WordFrame, you agree that you will not reproduce, duplicate, copy, sell, trade or resell the Services for any purpose.
  5.4 You agree that you are solely responsible for (and that LanteDex / WordFrame has no responsibility to you or to any third party for) any breach of your obligations under the Terms and for the consequences (including any loss or damage which LanteDex / WordFrame may suffer) of any such breach.

6. Privacy and your personal information
  6.1 For information about LanteDex / WordFrame’s data protection practices, please read LanteDex / WordFrame’s privacy policy at http://vendor.example/site/privacy-policy/. This policy explains how LanteDex / WordFrame treats your personal information, and protects your privacy, when you use the Services.
  6.2 You agree to the use of your data in accordance with LanteDex / WordFrame’s privacy policies.

7. Content in the Services
  7.1 You understand that all information (such as data files, written text, computer software, music, audio files or other sounds, photographs, videos or other images) which you may have access to as part of, or through your use of, the Services are the sole responsibility of the person from which such content originated. All such information is referred to below as the “Content.”
  7.2 You should be aware that Content presented to you as part of the Services, including but not limited to advertisements in the Services and sponsored Content within the Services may be protected by intellectual property rights which are owned by the sponsors or advertisers who provide that Content to LanteDex / WordFrame (or by other persons or companies on their behalf). You may not modify, rent, lease, loan, sell, distribute or create derivative works based on this Content (either in whole or in part) unless you have been specifically told that you may do so by the owners of that Content, in a separate agreement.
  7.3 LanteDex / WordFrame reserves the right (but shall have no obligation) to pre-screen, review, flag, filter, modify, refuse or remove any or all Content from any Service. 
  7.4 You understand that by using the Services you may be exposed to Content that you may find offensive, indecent or objectionable and that, in this respect, you use the Services at your own risk.
  7.5 You agree that you are solely responsible for (and that LanteDex / WordFrame has no responsibility to you or to any third party for) any Content that you create, transmit or display while using the Services and for the consequences of your actions (including any loss or damage which LanteDex / WordFrame may suffer) by doing so.

8. Proprietary rights
  8.1 You acknowledge and agree that LanteDex / WordFrame (or other WordFrame Integra source code contributors) own all legal right, title and interest in and to the Services, including any intellectual property rights which subsist in the Services (whether those rights happen to be registered or not, and wherever in the world those rights may exist).
  8.2 Unless you have agreed otherwise in writing with LanteDex / WordFrame, nothing in the Terms gives you a right to use any of LanteDex / WordFrame’s trade names, trade marks, service marks, logos, domain names, and other distinctive brand features.
  8.3 If you have been given an explicit right to use any of these brand features in a separate written agreement with LanteDex / WordFrame, then you agree that your use of such features shall be in compliance with that agreement, any applicable provisions of the Terms, and LanteDex / WordFrame's brand feature use guidelines as updated from time to time. These guidelines can be viewed online at http://www.vendor.example/docs/image-library/. (or such other URL as LanteDex / WordFrame may provide for this purpose from time to time).
  8.4 LanteDex / WordFrame acknowledges and agrees that it obtains no right, title or interest from you (or your licensors) under these Terms in or to any Content that you submit, post, transmit or display on, or through, the Services, including any intellectual property rights which subsist in that Content (whether those rights happen to be registered or not, and wherever in the world those rights may exist). Unless you have agreed otherwise in writing with LanteDex / WordFrame, you agree that you are responsible for protecting and enforcing those rights and that LanteDex / WordFrame has no obligation to do so on your behalf.
  8.5 You agree that you shall not remove, obscure, or alter any proprietary rights notices (including copyright and trade mark notices) which may be affixed to or contained within the Services.
  8.6 Unless you have been expressly authorized to do so in writing by LanteDex / WordFrame, you agree that in using the Services, you will not use any trade mark, service mark, trade name, logo of any company or organization in a way that is likely or intended to cause confusion about the owner or authorized user of such marks, names or logos.

9. License from LanteDex / WordFrame
  9.1 LanteDex / WordFrame gives you a personal, worldwide, non-assignable and non-exclusive license to use the software provided to you by LanteDex / WordFrame as part of the Services as provided to you by LanteDex / WordFrame (referred to as the “Software” below). This license is for the sole purpose of enabling you to use and enjoy the benefit of the Services as provided by LanteDex / WordFrame, in the manner permitted by the Terms.
  9.2 Subject to section 1.2, you may not (and you may not permit anyone else to) copy, modify, create a derivative work of, reverse engineer, decompile or otherwise attempt to extract the source code of the Software or any part thereof, unless this is expressly permitted or required by law, or unless you have been specifically told that you may do so by LanteDex / WordFrame, in writing or the software package applicable license.
  9.3 Subject to section 1.2, unless LanteDex / WordFrame has given you specific written permission to do so, you may not assign (or grant a sub-license of) your rights to use the Software, grant a security interest in or over your rights to use the Software, or otherwise transfer any part of your rights to use the Software.

10. Content license from you
  10.1 You retain copyright and any other rights you already hold in Content which you submit, post or display on or through, the Services.

11. Software updates
  11.1 The Software which you use may automatically download and install updates from time to time from LanteDex / WordFrame. These updates are designed to improve, enhance and further develop the Services and may take the form of bug fixes, enhanced functions, new software modules and completely new versions. You agree to receive such updates (and permit LanteDex / WordFrame to deliver these to you) as part of your use of the Services.

12. Ending your relationship with LanteDex / WordFrame
  12.1 The Terms will continue to apply until terminated by either you or LanteDex / WordFrame as set out below.
  12.2 LanteDex / WordFrame may at any time, terminate its legal agreement with you if:
    (A) you have breached any provision of the Terms (or have acted in manner which clearly shows that you do not intend to, or are unable to comply with the provisions of the Terms); or
    (B) LanteDex / WordFrame is required to do so by law (for example, where the provision of the Services to you is, or becomes, unlawful); or
    (C) the partner with whom LanteDex / WordFrame offered the Services to you has terminated its relationship with LanteDex / WordFrame or ceased to offer the Services to you; or
    (D) LanteDex / WordFrame is transitioning to no longer providing the Services to users in the country in which you are resident or from which you use the service; or
    (E) the provision of the Services to you by LanteDex / WordFrame is, in LanteDex / WordFrame’s opinion, no longer commercially viable.
  12.3 Nothing in this Section shall affect LanteDex / WordFrame’s rights regarding provision of Services under Section 4 of the Terms.
  12.4 When these Terms come to an end, all of the legal rights, obligations and liabilities that you and LanteDex / WordFrame have benefited from, been subject to (or which have accrued over time whilst the Terms have been in force) or which are expressed to continue indefinitely, shall be unaffected by this cessation, and the provisions of paragraph 19.7 shall continue to apply to such rights, obligations and liabilities indefinitely.

13. EXCLUSION OF WARRANTIES
  13.1 NOTHING IN THESE TERMS, INCLUDING SECTIONS 13 AND 14, SHALL EXCLUDE OR LIMIT LANTEDEX / WORDFRAME’S WARRANTY OR LIABILITY FOR LOSSES WHICH MAY NOT BE LAWFULLY EXCLUDED OR LIMITED BY APPLICABLE LAW. SOME JURISDICTIONS DO NOT ALLOW THE EXCLUSION OF CERTAIN WARRANTIES OR CONDITIONS OR THE LIMITATION OR EXCLUSION OF LIABILITY FOR LOSS OR DAMAGE CAUSED BY NEGLIGENCE, BREACH OF CONTRACT OR BREACH OF IMPLIED TERMS, OR INCIDENTAL OR CONSEQUENTIAL DAMAGES. ACCORDINGLY, ONLY THE LIMITATIONS WHICH ARE LAWFUL IN YOUR JURISDICTION WILL APPLY TO YOU AND OUR LIABILITY WILL BE LIMITED TO THE MAXIMUM EXTENT PERMITTED BY LAW.
  13.2 YOU EXPRESSLY UNDERSTAND AND AGREE THAT YOUR USE OF THE SERVICES IS AT YOUR SOLE RISK AND THAT THE SERVICES ARE PROVIDED ""AS IS"" AND ""AS AVAILABLE.""
  13.3 IN PARTICULAR, LANTEDEX / WORDFRAME, ITS SUBSIDIARIES AND AFFILIATES, AND ITS LICENSORS DO NOT REPRESENT OR WARRANT TO YOU THAT:
   (A) YOUR USE OF THE SERVICES WILL MEET YOUR REQUIREMENTS,
   (B) YOUR USE OF THE SERVICES WILL BE UNINTERRUPTED, TIMELY, SECURE OR FREE FROM ERROR,
   (C) ANY INFORMATION OBTAINED BY YOU AS A RESULT OF YOUR USE OF THE SERVICES WILL BE ACCURATE OR RELIABLE, AND
   (D) THAT DEFECTS IN THE OPERATION OR FUNCTIONALITY OF ANY SOFTWARE PROVIDED TO YOU AS PART OF THE SERVICES WILL BE CORRECTED.
  13.4 ANY MATERIAL DOWNLOADED OR OTHERWISE OBTAINED THROUGH THE USE OF THE SERVICES IS DONE AT YOUR OWN DISCRETION AND RISK AND THAT YOU WILL BE SOLELY RESPONSIBLE FOR ANY DAMAGE TO YOUR COMPUTER SYSTEM OR OTHER DEVICE OR LOSS OF DATA THAT RESULTS FROM THE DOWNLOAD OF ANY SUCH MATERIAL.
  13.5 NO ADVICE OR INFORMATION, WHETHER ORAL OR WRITTEN, OBTAINED BY YOU FROM LANTEDEX / WORDFRAME OR THROUGH OR FROM THE SERVICES SHALL CREATE ANY WARRANTY NOT EXPRESSLY STATED IN THE TERMS.
  13.6 LANTEDEX / WORDFRAME FURTHER EXPRESSLY DISCLAIMS ALL WARRANTIES AND CONDITIONS OF ANY KIND, WHETHER EXPRESS OR IMPLIED, INCLUDING, BUT NOT LIMITED TO THE IMPLIED WARRANTIES AND CONDITIONS OF MERCHANTABILITY, FITNESS FOR A PARTICULAR PURPOSE AND NON-INFRINGEMENT.

14. LIMITATION OF LIABILITY
  14.1 SUBJECT TO OVERALL PROVISION IN PARAGRAPH 13.1 ABOVE, YOU EXPRESSLY UNDERSTAND AND AGREE THAT LANTEDEX / WORDFRAME, ITS SUBSIDIARIES AND AFFILIATES, AND ITS LICENSORS SHALL NOT BE LIABLE TO YOU FOR:
    (A) ANY DIRECT, INDIRECT, INCIDENTAL, SPECIAL CONSEQUENTIAL OR EXEMPLARY DAMAGES WHICH MAY BE INCURRED BY YOU, HOWEVER CAUSED AND UNDER ANY THEORY OF LIABILITY.. THIS SHALL INCLUDE, BUT NOT BE LIMITED TO, ANY LOSS OF PROFIT (WHETHER INCURRED DIRECTLY OR INDIRECTLY), ANY LOSS OF GOODWILL OR BUSINESS REPUTATION, ANY LOSS OF DATA SUFFERED, COST OF PROCUREMENT OF SUBSTITUTE GOODS OR SERVICES, OR OTHER INTANGIBLE LOSS;
    (B) ANY LOSS OR DAMAGE WHICH MAY BE INCURRED BY YOU, INCLUDING BUT NOT LIMITED TO LOSS OR DAMAGE AS A RESULT OF:
      (I) ANY RELIANCE PLACED BY YOU ON THE COMPLETENESS, ACCURACY OR EXISTENCE OF ANY ADVERTISING, OR AS A RESULT OF ANY RELATIONSHIP OR TRANSACTION BETWEEN YOU AND ANY ADVERTISER OR SPONSOR WHOSE ADVERTISING APPEARS ON THE SERVICES;
      (II) ANY CHANGES WHICH LANTEDEX / WORDFRAME MAY MAKE TO THE SERVICES, OR FOR ANY PERMANENT OR TEMPORARY CESSATION IN THE PROVISION OF THE SERVICES (OR ANY FEATURES WITHIN THE SERVICES);
      (III) THE DELETION OF, CORRUPTION OF, OR FAILURE TO STORE, ANY CONTENT AND OTHER COMMUNICATIONS DATA MAINTAINED OR TRANSMITTED BY OR THROUGH YOUR USE OF THE SERVICES;
      (IV) YOUR FAILURE TO PROVIDE LANTEDEX / WORDFRAME WITH ACCURATE ACCOUNT INFORMATION;
      (V) YOUR FAILURE TO KEEP YOUR PASSWORD OR ACCOUNT DETAILS SECURE AND CONFIDENTIAL;
  14.2 THE LIMITATIONS ON LANTEDEX / WORDFRAME’S LIABILITY TO YOU IN PARAGRAPH 14.1 ABOVE SHALL APPLY WHETHER OR NOT LANTEDEX / WORDFRAME HAS BEEN ADVISED OF OR SHOULD HAVE BEEN AWARE OF THE POSSIBILITY OF ANY SUCH LOSSES ARISING.

15. Copyright and trade mark policies
  15.1 It is LanteDex / WordFrame’s policy to respond to notices of alleged copyright infringement that comply with applicable international intellectual property law (including, in the United States, the Digital Millennium Copyright Act) and to terminating the accounts of repeat infringers. 
  15.2 LanteDex / WordFrame operates a trade mark complaints procedure in respect of LanteDex / WordFrame’s advertising business.

16. Advertisements
  16.1 Some of the Services are supported by advertising revenue and may display advertisements and promotions. These advertisements may be targeted to the content of information stored on the Services, queries made through the Services or other information.
  16.2 The manner, mode and extent of advertising by LanteDex / WordFrame on the Services are subject to change without specific notice to you.
  16.3 In consideration for LanteDex / WordFrame granting you access to and use of the Services, you agree that LanteDex / WordFrame may place such advertising on the Services.

17. Other content
  17.1 The Services may include hyperlinks to other web sites or content or resources. LanteDex / WordFrame may have no control over any web sites or resources which are provided by companies or persons other than LanteDex / WordFrame.
  17.2 You acknowledge and agree that LanteDex / WordFrame is not responsible for the availability of any such external sites or resources, and does not endorse any advertising, products or other materials on or available from such web sites or resources.
  17.3 You acknowledge and agree that LanteDex / WordFrame is not liable for any loss or damage which may be incurred by you as a result of the availability of those external sites or resources, or as a result of any reliance placed by you on the completeness, accuracy or existence of any advertising, products or other materials on, or available from, such web sites or resources.

18. Changes to the Terms
  18.1 LanteDex / WordFrame may make changes to the Universal Terms or Additional Terms from time to time. When these changes are made, LanteDex / WordFrame will make a new copy of the Universal Terms available at http://www.vendor.example/site/terms-of-use/ and any new Additional Terms will be made available to you from within, or through, the affected Services.
  18.2 You understand and agree that if you use the Services after the date on which the Universal Terms or Additional Terms have changed, LanteDex / WordFrame will treat your use as acceptance of the updated Universal Terms or Additional Terms.

19. General legal terms
  19.1 Sometimes when you use the Services, you may (as a result of, or in connection with your use of the Services) use a service or download a piece of software, or purchase goods, which are provided by another person or company. Your use of these other services, software or goods may be subject to separate terms between you and the company or person concerned. If so, the Terms do not affect your legal relationship with these other companies or individuals.
  19.2 The Terms constitute the whole legal agreement between you and LanteDex / WordFrame and govern your use of the Services (but excluding any services which LanteDex / WordFrame may provide to you under a separate written agreement), and completely replace any prior agreements between you and LanteDex / WordFrame in relation to the Services.
  19.3 You agree that LanteDex / WordFrame may provide you with notices, including those regarding changes to the Terms, by email, regular mail, or postings on the Services.
  19.4 You agree that if LanteDex / WordFrame does not exercise or enforce any legal right or remedy which is contained in the Terms (or which LanteDex / WordFrame has the benefit of under any applicable law), this will not be taken to be a formal waiver of LanteDex / WordFrame’s rights and that those rights or remedies will still be available to LanteDex / WordFrame.
  19.5 If any court of law, having the jurisdiction to decide on this matter, rules that any provision of these Terms is invalid, then that provision will be removed from the Terms without affecting the rest of the Terms. The remaining provisions of the Terms will continue to be valid and enforceable.
  19.6 You acknowledge and agree that each member of the group of companies of which LanteDex / WordFrame is the parent shall be third party beneficiaries to the Terms and that such other companies shall be entitled to directly enforce, and rely upon, any provision of the Terms which confers a benefit on (or rights in favor of) them. Other than this, no other person or company shall be third party beneficiaries to the Terms.
  19.7 The Terms, and your relationship with LanteDex / WordFrame under the Terms, shall be governed by the laws of the State of Colorado without regard to its conflict of laws provisions. You and LanteDex / WordFrame agree to submit to the exclusive jurisdiction of the courts located within the county of Colorado Springs, Colorado to resolve any legal matter arising from the Terms. Notwithstanding this, you agree that LanteDex / WordFrame shall still be allowed to apply for injunctive remedies (or an equivalent type of urgent legal relief) in any jurisdiction.

20. Additional Terms for Extensions for LanteDex / WordFrame WordFrame Integra
  20.1 These terms in this section apply if you install extensions on your copy of LanteDex / WordFrame WordFrame Integra. Extensions are small software programs or packages, developed by LanteDex / WordFrame or third parties, that can modify and enhance the functionality of  WordFrame Integra. 
  20.2 From time to time, WordFrame Integra may check with remote servers (hosted by LanteDex / WordFrame or by third parties) for available new or updates to existing extensions, including but not limited to bug fixes or enhanced functionality. You agree that such updates will be automatically requested, downloaded, and installed without further notice to you.
  20.3 From time to time, LanteDex / WordFrame may discover an extension that violates LanteDex / WordFrame developer terms or other legal agreements, laws, regulations or policies. WordFrame Integra will periodically download a list of such extensions from LanteDex / WordFrame’s servers. You agree that LanteDex / WordFrame may remotely disable or remove any such extension from user systems in its sole discretion. ";

    /// <summary>
    /// The designer-built InitializeComponent creates the label, the vertically scrolling multiline
    /// text box and the check box, lays them out, and attaches cbxAgree_CheckedChanged to the check
    /// box's CheckedChanged event.
    /// </summary>
    public TermsStep()
    {
      // This must run before Initialize or the handler can do anything, because both read tbxTerms
      // and cbxAgree, which only exist once this call has created them.
      InitializeComponent();
    }

    /// <summary>
    /// Prepares the step when the installer hands it the form and the workflow action. It passes
    /// both to the base class, loads the text, moves focus to the check box, and shows and enables
    /// the buttons. Apart from the base call, the workflow action is not used here.
    /// </summary>
    public override void Initialize(InstallerForm form, InstallWorkflowAction workflowAction)
    {
      // The base call comes first because every line below it that touches the buttons goes
      // through this.Form. That property is read only after the form has been handed to the base
      // class.
      base.Initialize(form, workflowAction);
      // Assigning Text replaces whatever the box already held, so running Initialize a second time
      // on the same instance shows the terms once, not twice.
      tbxTerms.Text = terms;
      // Focus goes to the check box rather than the long text box, so keyboard input acts on the
      // agreement first. Control.Focus has no effect when the control cannot take focus at that
      // moment.
      cbxAgree.Focus();
      // Back and Next are both made visible whatever the box state. Whether Next can be clicked is
      // decided by the enable call that follows.
      this.Form.ShowButtons(InstallerButtonType.Back, InstallerButtonType.Next);
      // Nothing in this class clears the box, so it may already be ticked if the installer reuses
      // this step after the user goes Back. In that case Back and Next are both passed to
      // EnableButtons right away. An unticked box passes only Back and leaves Next out of the
      // enabled set, so the user must tick it before moving on.
      if (cbxAgree.Checked)
        this.Form.EnableButtons(InstallerButtonType.Back, InstallerButtonType.Next);
      else
        this.Form.EnableButtons(InstallerButtonType.Back);
    }

    /// <summary>
    /// Validate data.
    /// </summary>
    /// <param name="workflowAction">workflow step.</param>
    /// <returns>true if all data is valid.</returns>
    public override bool ValidateInstallData(InstallWorkflowAction workflowAction)
    {
      // Validity is the check box state alone, and the workflow action argument is not read. An
      // unticked box yields false and a ticked one true, whatever else has been entered in earlier
      // steps.
      return cbxAgree.Checked;
    }

    /// <summary>
    /// Save install data.
    /// </summary>
    /// <param name="workflowAction">install workflow step.</param>
    public override void SaveInstallData(InstallWorkflowAction workflowAction)
    {
      // Nothing is written into the workflow action here. The only record of the agreement is this
      // trace message, so later steps cannot read the user's choice from the action.
      Tracer.WriteLine("Terms of use agreed.");
    }

    /// <summary>
    /// Runs on every change of the check box, through the subscription made in the designer code.
    /// It keeps the Next button's enabled state matched to the box after the step has been
    /// initialized, using the same two-way choice as Initialize. Both paths therefore give the same
    /// buttons for the same box state.
    /// </summary>
    private void cbxAgree_CheckedChanged(object sender, EventArgs e)
    {
      // Ticking the box passes Back and Next to EnableButtons, and clearing it passes only Back,
      // so ticking and then clearing returns the buttons to where they started. The handler goes
      // through this.Form, so it relies on Initialize having handed the form to the base class
      // before the box can change.
      if (cbxAgree.Checked)
        this.Form.EnableButtons(InstallerButtonType.Back, InstallerButtonType.Next);
      else
        this.Form.EnableButtons(InstallerButtonType.Back);
    }
  }
}
