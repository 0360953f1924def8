-- Seed data of the web-service stand-in. Dates are relative to the day the data file is built:
-- weeks run Monday to Sunday; the TSC user's last approved week ends the Sunday before last.
-- Sign-in accounts (e-mail / password) are in tblUsers below.

INSERT INTO tblFirm VALUES (1, 'Harbour Vale LLP');

INSERT INTO PELNELINSystem (FirmID, PeriodID, PeriodDay, AdvancePeriod, TimeUnitID, SpecifiedUnits, Name, Rate1Alias, Rate2Alias, Rate3Alias, Rate4Alias, Rate5Alias, Rate6Alias,
    ShowStateColumns, EnableExpenses, RepaidLeeway, BackDatedPosting, FutureDatedPosting, MultiCurrency, MultiSalesTax, ProvinceID, ExpenseSubmit, ExpenseExcludeExtensions,
    ExpenseReceiptsAlwaysRequired, CanadianExpensesStyle, ExpenseStatusApprovals, UseMultiLevelExpenseAnalysis, ShowGLDimensionsInExpenseApproval)
VALUES (1, 2, 1, 4, 0, 1, 'Harbour Vale LLP', 'Standard', 'Overtime', 'Reduced', '', '', '',
    1, 1, 0, 60, 30, 1, 1, 1, 1, 'exe;bat', 0, 0, 0, 1, 1);

-- Staff: 101 TSC user, 102 TSC approver, 103 Canadian-expenses user (map forms), 104 a staff member without a sign-in
-- account yet (registers with staff password ned2026), 105 a second Canadian-expenses user (earlier Canadian form).
INSERT INTO tblStaff (StaffID, StaffRef, Email, [Password], MaxHours, PrivPostTime, PrivApproveTime, PrivApproveExpense, PrivPostExpense, LastTS)
VALUES (101, 'JSMITH', 'jane.smith@example.com', '', 60, 1, 0, 0, 1, ''),
       (102, 'ABROOKS', 'alan.brooks@example.com', '', 60, 1, 1, 1, 1, ''),
       (103, 'CTREMBLAY', 'chloe.tremblay@example.com', '', 60, 1, 1, 1, 1, ''),
       (104, 'NNEWMAN', 'ned.newman@example.com', 'ned2026', 60, 1, 0, 0, 1, ''),
       (105, 'MGAGNON', 'marc.gagnon@example.com', '', 60, 1, 1, 0, 1, '');
-- The approver may hand the connection settings on as a QR code.
UPDATE tblStaff SET AllowQRCodeGeneration = 1 WHERE StaffRef = 'ABROOKS';

INSERT INTO PELNELINUserDetails (StaffID, TSCApplies, JobTitleID, StaffTypeID, DeptID, WorkgroupID, JurisdictionID, NominalID, OfficeID, LastApproved, StartDate, LeaveDate,
    StaffRef, Forename, Surname, Email, JobTitle, StaffTypeDescription, OfficeName, Department, WorkgroupName, Jurisdiction, NominalDescription, DefaultStateID,
    TimesheetCurrencyID, HomeCurrencyID, LastClaimPeriodID, HomeCountryID, ExpenseReceiptsPath, ProvinceID, GL_Dimension1ID, GL_Dimension2ID)
VALUES (101, 1, 1, 1, 1, 1, 1, 1, 0, datetime('now','localtime','start of day','weekday 0','-14 days'), '2020-01-06 00:00:00', NULL,
    'JSMITH', 'Jane', 'Smith', 'jane.smith@example.com', 'Senior', 'Fee earner', 'Head office', 'Audit', 'Audit team', 'Ontario', 'Fees income', 1, 1, 1, 0, 1, '', 1, 1, 1),
       (102, 1, 2, 1, 1, 1, 1, 1, 0, datetime('now','localtime','start of day','weekday 0','-14 days'), '2015-03-02 00:00:00', NULL,
    'ABROOKS', 'Alan', 'Brooks', 'alan.brooks@example.com', 'Partner', 'Fee earner', 'Head office', 'Audit', 'Audit team', 'Ontario', 'Fees income', 1, 1, 1, 0, 1, '', 1, 1, 1),
       (103, 0, 1, 1, 2, 2, 1, 1, 0, datetime('now','localtime','start of day','weekday 0','-14 days'), '2021-09-06 00:00:00', NULL,
    'CTREMBLAY', 'Chloe', 'Tremblay', 'chloe.tremblay@example.com', 'Manager', 'Fee earner', 'Head office', 'Tax', 'Tax team', 'Quebec', 'Fees income', 2, 1, 1, 0, 1, '', 2, 2, 2),
       (104, 0, 1, 1, 1, 1, 1, 1, 0, datetime('now','localtime','start of day','weekday 0','-14 days'), '2026-09-07 00:00:00', NULL,
    'NNEWMAN', 'Ned', 'Newman', 'ned.newman@example.com', 'Trainee', 'Fee earner', 'Head office', 'Audit', 'Audit team', 'Ontario', 'Fees income', 1, 1, 1, 0, 1, '', 1, 1, 1),
       (105, 0, 1, 1, 2, 2, 1, 1, 0, datetime('now','localtime','start of day','weekday 0','-14 days'), '2023-05-01 00:00:00', NULL,
    'MGAGNON', 'Marc', 'Gagnon', 'marc.gagnon@example.com', 'Senior', 'Fee earner', 'Head office', 'Tax', 'Tax team', 'Quebec', 'Fees income', 2, 1, 1, 0, 1, '', 2, 2, 2);

-- Personal settings. A key named after a PELNELINSystem column overrides the firm's value for that staff member
-- (tsp_PELNELINSystemDetails): the Canadian-expenses users (103, and 105 without the map forms) get the Canadian
-- expense style with status approvals. The TSC user keeps the earlier expense form (MobilePerDiemMods 'false').
INSERT INTO tblPersonalSettings (StaffID, [Key], Setting) VALUES
    (103, 'CanadianExpensesStyle', '1'), (103, 'ExpenseStatusApprovals', '1'),
    (105, 'CanadianExpensesStyle', '1'), (105, 'ExpenseStatusApprovals', '1'), (105, 'MobileEnableMapModsForCanadianExpenses', 'false'),
    (0, 'MobileEnableMapModsForCanadianExpenses', 'true'), (101, 'MobilePerDiemMods', 'false');

-- Sign-in accounts: passwords are plain here and in the README.
INSERT INTO tblUsers (UserID, Email, [Password], StaffRef) VALUES
    ('7f3c1a52-0101-4c1e-9d41-000000000101', 'jane.smith@example.com', 'jane2026', 'JSMITH'),
    ('7f3c1a52-0102-4c1e-9d41-000000000102', 'alan.brooks@example.com', 'alan2026', 'ABROOKS'),
    ('7f3c1a52-0103-4c1e-9d41-000000000103', 'chloe.tremblay@example.com', 'chloe2026', 'CTREMBLAY'),
    ('7f3c1a52-0105-4c1e-9d41-000000000105', 'marc.gagnon@example.com', 'marc2026', 'MGAGNON');

INSERT INTO PELNELINUserRates (StaffID, RateDate, CostRate, Rate1, Rate2, Rate3, Rate4, Rate5, Rate6) VALUES
    (101, '2026-01-01 00:00:00', 45, 120, 180, 90, 0, 0, 0),
    (102, '2026-01-01 00:00:00', 90, 250, 375, 200, 0, 0, 0),
    (103, '2026-01-01 00:00:00', 60, 160, 240, 120, 0, 0, 0),
    (104, '2026-01-01 00:00:00', 25, 70, 105, 50, 0, 0, 0),
    (105, '2026-01-01 00:00:00', 55, 150, 225, 110, 0, 0, 0);

INSERT INTO PELNELINPartner VALUES (1, 102, 'Alan Brooks', 'alan.brooks@example.com', 0);
INSERT INTO PELNELINManager VALUES (1, 103, 'Chloe Tremblay', 'chloe.tremblay@example.com', 0);
INSERT INTO PELNELINSupervisor VALUES (1, 101, 'Jane Smith', 'jane.smith@example.com', 0);

INSERT INTO PELNELINClients VALUES
    (0, 0, '', 'HVLLP', 'Harbour Vale LLP (internal)', 1, 1, 0),
    (0, 1, 'C1', 'ACME01', 'Acme Manufacturing Ltd', 1, 1, 0),
    (0, 2, 'C2', 'BLUE02', 'Bluewater Marine Inc', 1, 1, 0),
    (0, 3, 'C3', 'CEDAR03', 'Cedar Homes Co', 1, 1, 0),
    (0, 4, 'C4', 'NORTH04', 'Northwind Foods Ltd', 1, 1, 0);

-- job_OfficeID, job_JobID, job_UniqueID, job_JobRef, job_JobName, job_ClientID, job_NonChargeable, job_DefaultRate, job_DefaultChargeAcID, partner, manager, supervisor, suspended, state, type, contract nominal
INSERT INTO PELNELINJobs VALUES
    (0, 0, 'J0', '', 'Non-chargeable time', 0, 1, 1, 0, 1, 1, 1, 0, 1, 2, 0),
    (0, 1, 'J1', 'ADMIN', 'Administration', 0, 1, 1, 4, 1, 1, 1, 0, 1, 2, 0),
    (0, 2, 'J2', 'LEAVE', 'Holiday and leave', 0, 1, 1, 5, 1, 1, 1, 0, 1, 2, 0),
    (0, 11, 'J11', 'ACME-AUD26', 'Annual audit 2026', 1, 0, 1, 1, 1, 1, 1, 0, 1, 1, 1),
    (0, 12, 'J12', 'ACME-TAX26', 'Corporate tax return 2026', 1, 0, 1, 2, 1, 1, 1, 0, 1, 1, 1),
    (0, 21, 'J21', 'BLUE-ADV', 'Acquisition advisory', 2, 0, 1, 3, 1, 1, 1, 0, 2, 1, 2),
    (0, 31, 'J31', 'CEDAR-BK', 'Monthly bookkeeping', 3, 0, 3, 1, 1, 1, 1, 0, 1, 1, 1),
    (0, 41, 'J41', 'NORTH-AUD', 'Year-end audit', 4, 0, 1, 1, 1, 1, 1, 0, 3, 1, 1);

INSERT INTO PELNELINStage VALUES
    (0, 0, 'No stage', NULL),
    (101, 11, 'Planning', NULL), (102, 11, 'Fieldwork', NULL), (103, 11, 'Completion', NULL),
    (121, 12, 'Preparation', NULL), (122, 12, 'Review', NULL),
    (211, 21, 'Due diligence', NULL),
    (411, 41, 'Planning', '2026-10-30 00:00:00'), (412, 41, 'Fieldwork', NULL);

-- Tasks (charge accounts). ChargeTypeID 24 is time on a job, 4 non-chargeable time, 5 is expenses.
INSERT INTO PELNELINChargeAccs VALUES
    (1, 'AUD', 'Audit work', 1, 0, 24, 0, 0, 0, 0, 0),
    (2, 'TAX', 'Tax compliance', 1, 0, 24, 0, 0, 0, 0, 0),
    (3, 'ADV', 'Advisory', 1, 0, 24, 0, 0, 0, 0, 0),
    (4, 'ADM', 'Administration', 1, 0, 4, 0, 0, 0, 0, 0),
    (5, 'HOL', 'Holiday', 1, 0, 4, 0, 0, 0, 1, 0),
    (6, 'SICK', 'Sick leave', 1, 0, 4, 0, 0, 0, 1, 0),
    (7, 'TRV', 'Travel time', 3, 0, 24, 0, 0, 0, 0, 0),
    (50, 'EXP', 'Expenses', 1, 0, 5, 0, 0, 0, 0, 0);
INSERT INTO PELNELINChargeAcJobType VALUES (1, 1), (2, 1), (3, 1), (7, 1), (50, 1), (4, 2), (5, 2), (6, 2), (7, 2), (50, 2);

INSERT INTO PELNELINState VALUES (1, 'ON', 'Ontario', 0), (2, 'QC', 'Quebec', 0), (3, 'NY', 'New York', 0), (4, 'BC', 'British Columbia', 1);
INSERT INTO PELNELINJobState VALUES (11, 1), (11, 2), (12, 1), (21, 2), (31, 1), (41, 3), (41, 1);
INSERT INTO PELNELINNominalAccs VALUES (1, '4000', 'Fees income', 0), (2, '4100', 'Contract income', 0);
INSERT INTO PELNELINAuthority VALUES ('ABROOKS', 1, 'ApproveTime'), ('ABROOKS', 1, 'ApproveExpenses');
INSERT INTO PELNELINLoginRestrictions VALUES (102, 101, 0), (102, 103, 0);
INSERT INTO PELNELINPublicHolidays VALUES (1, 1, '2026-12-25 00:00:00', 'Christmas Day', 7.5, 9, 5), (2, 1, '2026-12-28 00:00:00', 'Boxing Day (observed)', 7.5, 9, 5),
    (3, 1, '2027-01-01 00:00:00', 'New Year''s Day', 7.5, 9, 5);

-- Countries, provinces, currencies and sales tax.
INSERT INTO PELNELINCurrency VALUES (1, 'Canadian dollar', '$', 0, 2), (2, 'US dollar', 'US$', 1, 2), (3, 'Pound sterling', '£', 1, 2), (4, 'Euro', '€', 1, 2);
INSERT INTO PELNELINCountries VALUES (1, 'Canada', 1, 1, 0), (2, 'United States', 0, 2, 0), (3, 'United Kingdom', 0, 3, 0), (4, 'France', 0, 4, 0);
INSERT INTO PELNELINCountryCurrencies VALUES (1, 1, 0), (1, 2, 0), (2, 2, 0), (3, 3, 0), (4, 4, 0);
-- SalesTaxRule: 0 GST and PST, 1 PST stacked on GST, 2 GST only, 3 HST.
INSERT INTO PELNELINProvince VALUES (1, 'Ontario', 3), (2, 'Quebec', 0), (3, 'British Columbia', 0), (4, 'Alberta', 2);
-- VATID, Desc, Rate, ProvinceID, CountryID, DefaultRate
INSERT INTO ASTVAT VALUES (1, 'HST', 13, 1, 1, 1), (2, 'GST', 5, 0, 1, 1), (3, 'QST', 9.975, 2, 1, 0), (4, 'PST', 7, 3, 1, 0), (5, 'Exempt', 0, 0, 0, 0);
-- RateTypeID (1 GST or the federal part of HST, 2 PST or the provincial part of HST), ProvinceID, VATID (the expense type's tax code), ApplyDate, Rate
INSERT INTO ASTVATRates VALUES (1, 1, 1, '2008-01-01 00:00:00', 5), (2, 1, 1, '2010-07-01 00:00:00', 8),
    (1, 2, 1, '2008-01-01 00:00:00', 5), (2, 2, 1, '2012-01-01 00:00:00', 9.5), (2, 2, 1, '2013-01-01 00:00:00', 9.975),
    (1, 3, 1, '2008-01-01 00:00:00', 5), (2, 3, 1, '2013-04-01 00:00:00', 7), (1, 4, 1, '2008-01-01 00:00:00', 5),
    (1, 1, 2, '2008-01-01 00:00:00', 5), (1, 2, 2, '2008-01-01 00:00:00', 5), (1, 3, 2, '2008-01-01 00:00:00', 5), (1, 4, 2, '2008-01-01 00:00:00', 5);
-- Exchange rates to the home currency for every day of the year around today.
WITH RECURSIVE days(d) AS (SELECT date('now','localtime','-200 days') UNION ALL SELECT date(d, '+1 day') FROM days WHERE d < date('now','localtime','+200 days'))
INSERT INTO tblExchangeRates (CurrencyID, ExchangeDay, ExchangeRate)
SELECT c.CurrencyID, d || ' 00:00:00', c.Rate FROM days, (SELECT 1 AS CurrencyID, 1.0 AS Rate UNION ALL SELECT 2, 1.37 UNION ALL SELECT 3, 1.74 UNION ALL SELECT 4, 1.49) c;

-- Expense types: mileage by map route, per diem, multi-level analysis.
INSERT INTO PELNELINExpenseLvl VALUES (1, 1, 'Travel'), (1, 2, 'Subsistence'), (1, 3, 'Office'), (2, 1, 'Domestic'), (2, 2, 'International'), (3, 1, 'Client visit'), (3, 2, 'Training'),
    (3, 3, 'Own car'), (3, 4, 'Taxi'), (3, 5, 'Accommodation'), (3, 6, 'Meals');
INSERT INTO PELNELINExpenseAnalysis VALUES (1, 'Project', 0), (2, 'Event', 0);
INSERT INTO PELNELINExpenseAnalysisItem VALUES (1, 1, 'Internal project', 101, 0, '2026-01-01 00:00:00', NULL), (2, 1, 'Client project', 102, 0, '2026-01-01 00:00:00', NULL),
    (3, 2, 'Partner conference', 201, 0, '2026-01-01 00:00:00', '2027-12-31 00:00:00');
-- ExpenseID, ExpenseDesc, ExpenseRate, IsUnitRate, UnitDesc, ChargeAcID, Tax, NonChargeable, TaxType1, ForceDetails, Hide, RechargeType, Markup, BackOfficeType, EditUnitRate,
-- OverrideRateCurrency, OverrideDP, TaxFactoringApplies, RecapturingApplies, DisableTaxEditing, Tooltip, Lvl1ID..Lvl5ID, ExpenseAnalysisID, PerDiemExpense, UseMaps, ExpenseReceiptsThreshold
INSERT INTO PELNELINExpenses VALUES
    (1, 'Mileage', 0.61, 1, 'km', 50, 0, 0, 5, 1, 0, 1, 0, 0, 0, 0, 0, 0, 0, 1, 'Distance driven in your own car', 1, 1, 3, 0, 0, 0, 0, 1, NULL),
    (2, 'Hotel', 0, 0, '', 50, 13, 0, 1, 0, 0, 1, 0, 2, 0, 0, 0, 0, 0, 0, 'Accommodation', 2, 1, 5, 0, 0, 1, 0, 0, 25),
    (3, 'Meals', 0, 0, '', 50, 13, 0, 1, 0, 0, 1, 0, 3, 0, 0, 0, 1, 0, 0, 'Meals while travelling', 2, 1, 6, 0, 0, 1, 0, 0, 25),
    (4, 'Per diem', 0, 0, 'days', 50, 0, 0, 5, 0, 0, 1, 0, 4, 0, 0, 0, 0, 0, 1, 'Daily allowance', 2, 2, 1, 0, 0, 0, 1, 0, NULL),
    (5, 'Air fare', 0, 0, '', 50, 0, 0, 2, 1, 0, 1, 0, 5, 0, 0, 0, 0, 0, 0, 'Flights', 1, 2, 1, 0, 0, 1, 0, 0, 0),
    (6, 'Taxi', 0, 0, '', 50, 13, 0, 1, 0, 0, 1, 0, 6, 0, 0, 0, 0, 0, 0, 'Taxi and ride share', 1, 1, 4, 0, 0, 0, 0, 0, 25),
    (7, 'Training course', 0, 0, '', 50, 13, 1, 1, 0, 0, 0, 0, 7, 0, 0, 0, 0, 1, 0, 'Courses and seminars', 3, 1, 2, 0, 0, 2, 0, 0, 25);
INSERT INTO PELNELINExpensePerDiem VALUES (1, 4, 'Breakfast', 15), (2, 4, 'Lunch', 20), (3, 4, 'Dinner', 35), (4, 4, 'Incidentals', 10);
INSERT INTO tblExpensePerDiem (PerDiemId) VALUES (1), (2), (3), (4);
INSERT INTO PELNELINExpensesVAT VALUES (2, 1, 1, 0, 0, 0, 0), (3, 1, 1, 0, 0, 0, 0), (6, 1, 1, 0, 0, 0, 0), (7, 1, 1, 0, 0, 0, 0), (2, 2, 5, 0, 0, 0, 0);
INSERT INTO PELNELINExpensesVATDeductible VALUES (3, '2026-01-01 00:00:00', 50);
INSERT INTO PELNELINExpensesRecaptureRate VALUES (7, 1, '2026-01-01 00:00:00', 100);
INSERT INTO PELNELINExpensesRejectionReasons VALUES (1, 'Receipt missing'), (2, 'Not rechargeable to this job'), (3, 'Amount above policy');
INSERT INTO tblExpensesStatuses VALUES (1, 'Draft', 0, 0, 0, 0, 0, 0), (2, 'Submitted', 1, 1, 0, 0, 0, 0), (3, 'Approved', 2, 1, 1, 0, 0, 0),
    (4, 'Claimed', 3, 1, 1, 1, 0, 0), (5, 'Rejected', 4, 0, 0, 0, 1, 1);
-- GLCodeID, Code, Description, IsChargeableExp, NominalID, IsNonChargeableExp
INSERT INTO ASTGLCodes VALUES (1, '6100', 'Travel recharged', 1, 1, 0), (2, '6110', 'Subsistence recharged', 1, 1, 0), (3, '7100', 'Travel (overhead)', 0, 0, 1),
    (4, '7200', 'Training (overhead)', 0, 0, 1), (5, '6120', 'Contract travel', 1, 2, 1);
INSERT INTO ASTGLDimension VALUES (1, 1, 'Head office'), (1, 2, 'Montreal branch'), (2, 1, 'Audit department'), (2, 2, 'Tax department');

-- Timesheet control: custom period ends (used when PeriodID is 6) and the employee preferences.
WITH RECURSIVE weeks(d) AS (SELECT date('now','localtime','weekday 0','-84 days') UNION ALL SELECT date(d, '+7 days') FROM weeks WHERE d < date('now','localtime','weekday 0','+84 days'))
INSERT INTO tblTSCPeriods ([Date]) SELECT d || ' 00:00:00' FROM weeks;

-- Employee preferences: check boxes hold 'true'/'false' (read with Convert.ToBoolean), numbers and options their
-- values. 175 lists those shown on the device, 178 the home buttons (1 = expenses), 179 the past timesheets kept.
INSERT INTO tblASTmastpref VALUES
    (4, '', 'ULTRACOMBO', 0, '0', 'Initial timesheet date'),
    (6, '', 'ULTRANUMERICEDITOR', 0, '4', 'Timesheet history periods'),
    (10, '', 'ULTRACOMBO', 0, '4', 'Default transaction type'),
    (14, '', 'ULTRACHECKEDITOR', 0, 'false', 'Show work type column'),
    (34, '', 'ULTRACHECKEDITOR', 0, 'false', 'Refresh master data on startup'),
    (36, '', 'ULTRACOMBO', 0, '2', 'Initial timesheet period'),
    (60, '', 'ULTRANUMERICEDITOR', 0, '15', 'Calendar view: time slot (minutes)'),
    (65, '', 'ULTRATEXTEDITOR', 0, '09:00', 'Core time start (HH:MM)'),
    (66, '', 'ULTRATEXTEDITOR', 0, '17:30', 'Core time end (HH:MM)'),
    (100, '', 'ULTRACHECKEDITOR', 0, 'false', 'Use job type flags for non-chargeable time'),
    (103, '', 'ULTRACHECKEDITOR', 0, 'false', 'Hide rates'),
    (106, '', 'ULTRACHECKEDITOR', 0, 'false', 'Always show the rate value'),
    (109, '', 'ULTRACHECKEDITOR', 0, 'false', 'Narrative required on time'),
    (110, '', 'ULTRACHECKEDITOR', 0, 'false', 'Narrative required on expenses'),
    (116, '', 'ULTRACHECKEDITOR', 0, 'false', 'Validate expense posting dates'),
    (126, '', 'ULTRACHECKEDITOR', 0, 'false', 'Disable timesheet sync before load'),
    (127, '', 'ULTRANUMERICEDITOR', 0, '0', 'Expense amounts in grid'),
    (132, '', 'ULTRACHECKEDITOR', 0, 'false', 'Old timesheet period selection'),
    (133, '', 'ULTRACHECKEDITOR', 0, '0', 'Disable expense approval'),
    (144, '', 'ULTRACHECKEDITOR', 0, 'false', 'Only default a single stage'),
    (156, '', 'ULTRATEXTEDITOR', 0, 'No stage', 'Description of stage 0'),
    (157, '', 'ULTRANUMERICEDITOR', 0, '0', 'Bypass processing options'),
    (159, '', 'ULTRACHECKEDITOR', 0, 'false', 'Disable job default state'),
    (160, '', 'ULTRACHECKEDITOR', 0, 'false', 'Show staff default in job state list'),
    (162, '', 'ULTRACHECKEDITOR', 0, 'false', 'Enforce the highest rate'),
    (175, '<hide>', 'MASTER', 0, '4,36,176,10,179,14,65,34', 'Preferences shown on mobile'),
    (176, '', 'ULTRACHECKEDITOR', 0, 'false', 'Start time required'),
    (177, '', 'ULTRANUMERICEDITOR', 0, '0', 'Expenses must be on a job'),
    (178, '<hide>', 'MASTER', 0, '1', 'Mobile home buttons'),
    (179, '<hide>', 'ULTRANUMERICEDITOR', 0, '4', 'No. past T/S held locally (incl. client/job history)');
INSERT INTO tblASTmastopts VALUES (4, 1, 1, 'Today', '0'), (4, 2, 2, 'Start of period', '1'),
    (10, 1, 1, 'Time', '4'), (10, 2, 2, 'Expense', '5'),
    (36, 1, 1, 'Current saved period', '0'), (36, 2, 2, 'Latest period', '1'), (36, 3, 3, 'Period containing yesterday', '2');

INSERT INTO tblPELNELINRefreshDataKeys VALUES (0, '');
INSERT INTO tblReplace VALUES ('', '', '', '', '', '');
INSERT INTO tblBanner VALUES ('OBRAVEX', 0, '', '');

-- Time posted by the TSC user: last week Monday to Friday, and this Monday. Time on a job is charge type 24, time on a task alone 4.
INSERT INTO tblWip (StaffID, ClientID, JobID, ChargeAcID, ChargeTypeID, StageID, [Date], TSDay, PostingDate, Units, Rate, CostRate, Amount, NonChargeable, Detail, RateType,
    StartDateTime, StateID, PostedByStaffID, ChargeControlID, Imported, CreatedByApplicationID)
SELECT 101, j.ClientID, j.JobID, j.ChargeAcID, 24, j.StageID, date('now','localtime','weekday 0','-7 days') || ' 00:00:00',
       date('now','localtime','weekday 0','-13 days', '+' || (w.n - 1) || ' days') || ' 00:00:00', datetime('now','localtime','start of day'), j.Units, 120, 45, j.Units * 120, 0, j.Detail, 1,
       date('now','localtime','weekday 0','-13 days', '+' || (w.n - 1) || ' days') || ' 09:00:00', 1, 101, 1, 0, 4
FROM (SELECT 1 AS n UNION ALL SELECT 2 UNION ALL SELECT 3 UNION ALL SELECT 4 UNION ALL SELECT 5) w,
     (SELECT 1 AS ClientID, 11 AS JobID, 1 AS ChargeAcID, 102 AS StageID, 5.5 AS Units, 'Fieldwork: revenue testing' AS Detail
      UNION ALL SELECT 3, 31, 1, 0, 2.0, 'Monthly accounts') j;
INSERT INTO tblWip (StaffID, ClientID, JobID, ChargeAcID, ChargeTypeID, StageID, [Date], TSDay, PostingDate, Units, Rate, CostRate, Amount, NonChargeable, Detail, RateType,
    StartDateTime, StateID, PostedByStaffID, ChargeControlID, Imported, CreatedByApplicationID)
VALUES (101, 1, 12, 2, 24, 121, date('now','localtime','weekday 0') || ' 00:00:00', date('now','localtime','weekday 0','-6 days') || ' 00:00:00',
        datetime('now','localtime','start of day'), 3.5, 120, 45, 420, 0, 'Tax computations', 1, date('now','localtime','weekday 0','-6 days') || ' 09:00:00', 1, 101, 1, 0, 4),
       (101, 0, 0, 4, 4, 0, date('now','localtime','weekday 0') || ' 00:00:00', date('now','localtime','weekday 0','-6 days') || ' 00:00:00',
        datetime('now','localtime','start of day'), 1.0, 0, 45, 0, 1, 'Team meeting', 1, date('now','localtime','weekday 0','-6 days') || ' 13:00:00', 1, 101, 1, 0, 4);

-- Approved history of the TSC user: the two weeks up to the last approved period end.
INSERT INTO tblWip (StaffID, ClientID, JobID, ChargeAcID, ChargeTypeID, StageID, [Date], TSDay, PostingDate, Units, Rate, CostRate, Amount, NonChargeable, Detail, RateType,
    StartDateTime, StateID, Approved, Submitted, SubmittedByID, PostedByStaffID, ChargeControlID, Imported, CreatedByApplicationID)
SELECT 101, 1, 11, 1, 24, 101, date('now','localtime','weekday 0', (-7 * w.n - 7) || ' days') || ' 00:00:00',
       date('now','localtime','weekday 0', (-7 * w.n - 13 + d.n) || ' days') || ' 00:00:00', datetime('now','localtime','start of day','-7 days'), 7.5, 120, 45, 900, 0, 'Audit planning', 1,
       date('now','localtime','weekday 0', (-7 * w.n - 13 + d.n) || ' days') || ' 09:00:00', 1, 1, 1, 101, 101, 1, 0, 4
FROM (SELECT 1 AS n UNION ALL SELECT 2) w, (SELECT 0 AS n UNION ALL SELECT 1 UNION ALL SELECT 2 UNION ALL SELECT 3 UNION ALL SELECT 4) d;
INSERT INTO tblReadyToApprove (StaffID, TimeSheetDate) VALUES (101, date('now','localtime','weekday 0','-14 days') || ' 00:00:00');

-- The approver's last week, submitted and waiting for approval; the Canadian (non-TSC) user's time of this week and last.
INSERT INTO tblWip (StaffID, ClientID, JobID, ChargeAcID, ChargeTypeID, StageID, [Date], TSDay, PostingDate, Units, Rate, CostRate, Amount, NonChargeable, Detail, RateType,
    StartDateTime, StateID, Submitted, SubmittedByID, PostedByStaffID, ChargeControlID, Imported, CreatedByApplicationID)
SELECT 102, 2, 21, 3, 24, 211, date('now','localtime','weekday 0','-7 days') || ' 00:00:00', date('now','localtime','weekday 0', (d.n - 13) || ' days') || ' 00:00:00',
       datetime('now','localtime','start of day','-1 days'), 6, 250, 90, 1500, 0, 'Due diligence review', 1, date('now','localtime','weekday 0', (d.n - 13) || ' days') || ' 08:30:00', 2, 1, 102, 102, 1, 0, 4
FROM (SELECT 0 AS n UNION ALL SELECT 1 UNION ALL SELECT 2 UNION ALL SELECT 3 UNION ALL SELECT 4) d;
INSERT INTO tblReadyToApprove (StaffID, TimeSheetDate) VALUES (102, date('now','localtime','weekday 0','-7 days') || ' 00:00:00');
INSERT INTO tblWip (StaffID, ClientID, JobID, ChargeAcID, ChargeTypeID, StageID, [Date], TSDay, PostingDate, Units, Rate, CostRate, Amount, NonChargeable, Detail, RateType,
    StartDateTime, StateID, PostedByStaffID, ChargeControlID, Imported, CreatedByApplicationID)
SELECT 103, 4, 41, 1, 24, 412, date('now','localtime','weekday 0', (-7 * w.n) || ' days') || ' 00:00:00', date('now','localtime','weekday 0', (-7 * w.n - 6 + d.n) || ' days') || ' 00:00:00',
       datetime('now','localtime','start of day'), 7, 160, 60, 1120, 0, 'Fieldwork at Northwind', 1, date('now','localtime','weekday 0', (-7 * w.n - 6 + d.n) || ' days') || ' 09:00:00', 2, 103, 1, 0, 4
FROM (SELECT 0 AS n UNION ALL SELECT 1) w, (SELECT 0 AS n UNION ALL SELECT 1 UNION ALL SELECT 2) d
WHERE date('now','localtime','weekday 0', (-7 * w.n - 6 + d.n) || ' days') <= date('now','localtime');

-- Expenses: the TSC user's mileage by route last week, the Canadian user's hotel, the approver's submitted taxi fare.
INSERT INTO tblWip (WIPID, StaffID, ClientID, JobID, ChargeAcID, ChargeTypeID, StageID, [Date], TSDay, PostingDate, Units, Rate, Amount, NonChargeable, Detail, RateType, StateID, PostedByStaffID, CreatedByApplicationID)
VALUES (5001, 101, 1, 11, 50, 25, 102, date('now','localtime','weekday 0','-11 days') || ' 00:00:00', date('now','localtime','weekday 0','-11 days') || ' 00:00:00',
        date('now','localtime','weekday 0','-11 days') || ' 00:00:00', 84, 0.61, 51.24, 0, 'Office to Acme plant and back', 1, 1, 101, 4),
       (5002, 103, 4, 41, 50, 25, 412, date('now','localtime','weekday 0','-10 days') || ' 00:00:00', date('now','localtime','weekday 0','-10 days') || ' 00:00:00',
        datetime('now','localtime','start of day'), 1, 0, 142.38, 0, 'Hotel during fieldwork', 1, 2, 103, 4),
       (5003, 102, 2, 21, 50, 25, 211, date('now','localtime','weekday 0','-12 days') || ' 00:00:00', date('now','localtime','weekday 0','-12 days') || ' 00:00:00',
        date('now','localtime','weekday 0','-12 days') || ' 00:00:00', 1, 0, 38.42, 0, 'Taxi to Bluewater', 1, 2, 102, 4);
UPDATE tblWip SET Submitted = 1, SubmittedByID = 102 WHERE WIPID = 5003;
INSERT INTO tblWIPExpenses (WIPID, TaxType1, Tax1, CurrencyID, CurrencyAmount, ExpenseID, Supplier, ProvinceID, TaxType2, Tax2, GrossAmount, NetExpense, ExpenseRate, ExpenseAmount,
    ExpenseGross, ExpenseTax1, ExpenseTax2, ExpenseNet, HomeRate, HomeAmount, HomeGross, HomeTax1, HomeTax2, HomeNet, FunctionalAmount, NetAmount, MarkupAmount, RepaidAdjust,
    ClaimPeriodID, ClaimApprovedByID, CountryID, ExpenseCurrencyID, Reference, ErrorStatus, Units, ApprovedBy, ExpenseWIP, FunctionalRate, WipAmount, ReceiptFile,
    FunctionalTaxPaid, FunctionalRecapture, GLCodeID, ExpenseAnalysisItemID, GL_Dimension1ID, GL_Dimension2ID, RouteID, CalculatedUnits, ExpenseStatusID)
VALUES (5001, 5, 0, 1, 51.24, 1, '', 1, 0, 0, 51.24, 1, 0.61, 51.24, 51.24, 0, 0, 51.24, 1, 51.24, 51.24, 0, 0, 51.24, 51.24, 51.24, 0, 0,
        0, 0, 1, 1, '', 0, 84, 0, 51.24, 1, 51.24, '', 0, 0, 1, 2, 1, 1, 1, 84, 1),
       (5002, 2, 5.99, 1, 142.38, 2, 'Chateau Hotel', 2, 3, 11.96, 142.38, 1, 1, 124.43, 142.38, 5.99, 11.96, 124.43, 1, 142.38, 142.38, 5.99, 11.96, 124.43, 142.38, 124.43, 0, 0,
        0, 0, 1, 1, 'INV-2291', 0, 1, 0, 142.38, 1, 142.38, 'hotel_5002.jpg', 17.95, 0, 2, 2, 2, 2, 0, 1, 2),
       (5003, 1, 4.42, 1, 38.42, 6, 'City Cabs', 1, 0, 0, 38.42, 1, 38.42, 34.00, 38.42, 4.42, 0, 34.00, 1, 38.42, 38.42, 4.42, 0, 34.00, 38.42, 34.00, 0, 0,
        0, 0, 1, 1, 'T-88412', 0, 1, 0, 38.42, 1, 38.42, '', 4.42, 0, 3, 1, 1, 1, 0, 1, 2);
INSERT INTO tblReceipts (WipID, ReceiptFile, FileContent) VALUES (5002, 'hotel_5002.jpg', 'UmVjZWlwdDogQ2hhdGVhdSBIb3RlbCwgMSBuaWdodCwgMTQyLjM4IENBRA==');

-- The maps service: places, settings (base address added by the server) and a saved route.
INSERT INTO tblMapConfig VALUES ('stand-in-key', 8, 5, 1);
INSERT INTO tblMapCountries VALUES ('CA'), ('US');
INSERT INTO tblMapPlaces VALUES
    ('place-hv-office', '100 King St W, Toronto, ON M5X 1A9, Canada', 43.6487, -79.3817, 'CA'),
    ('place-acme-plant', '2500 Dixie Rd, Mississauga, ON L4Y 2A1, Canada', 43.6089, -79.5923, 'CA'),
    ('place-bluewater', '1 Port St E, Mississauga, ON L5G 4N1, Canada', 43.5503, -79.5826, 'CA'),
    ('place-cedar', '300 Hagey Blvd, Waterloo, ON N2L 0A4, Canada', 43.4765, -80.5396, 'CA'),
    ('place-northwind', '1000 Rue Sherbrooke O, Montreal, QC H3A 3G4, Canada', 45.5017, -73.5758, 'CA'),
    ('place-pearson', 'Toronto Pearson International Airport, Mississauga, ON L5P 1B2, Canada', 43.6777, -79.6248, 'CA'),
    ('place-home-jsmith', '45 Elm Ave, Toronto, ON M4W 1N2, Canada', 43.6781, -79.3807, 'CA'),
    ('place-ottawa', '111 Wellington St, Ottawa, ON K1A 0A9, Canada', 45.4236, -75.7009, 'CA'),
    ('place-buffalo', '65 Niagara Square, Buffalo, NY 14202, USA', 42.8864, -78.8784, 'US');
INSERT INTO tblMapLocations (StaffID, Address, Description, Home, Office, [Default], Favourite) VALUES
    (102, '100 King St W, Toronto, ON M5X 1A9, Canada', 'Office', 0, 1, 1, 1),
    (101, '100 King St W, Toronto, ON M5X 1A9, Canada', 'Office', 0, 1, 1, 1),
    (101, '45 Elm Ave, Toronto, ON M4W 1N2, Canada', 'Home', 1, 0, 0, 0),
    (101, '2500 Dixie Rd, Mississauga, ON L4Y 2A1, Canada', 'Acme plant', 0, 0, 0, 1),
    (103, '100 King St W, Toronto, ON M5X 1A9, Canada', 'Office', 0, 1, 1, 1);
INSERT INTO tblMapRoutes (RouteID, StaffID, Description, DistanceInMetres, RoundTrip, CallerID) VALUES (1, 101, 'Office to Acme plant', 42000, 1, 4);
INSERT INTO tblMapRouteAddresses VALUES (1, 1, '100 King St W, Toronto, ON M5X 1A9, Canada'), (1, 2, '2500 Dixie Rd, Mississauga, ON L4Y 2A1, Canada');
