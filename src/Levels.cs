/*
 * Builds the current puzzle level as a static list of ComponentData entries plus separate start
 * and end components. It either reads a stored level XML resource or chains two or three random
 * template files and then shuffles the result. ReadXML is the single parser: it appends entries,
 * lays them out in rows through UpdateRows, and records each template's main inputs and outputs in
 * shared static arrays, so a following template can take its input types from the previous
 * template's outputs. Callers then read entries by index through the GetCurrent accessors.
 * SaveLevel writes the state back in the same XML shape, and SetRandomLevel fills it directly
 * without a file.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;
using System.IO;

public static class Levels  {
    public const int MAX_LEVEL = 100;

	public static int MAX_COMPONENTS = 65;
    private static int LEVEL_NUM = 1;
    private static int[] levelRows = { 3, 3, 3, 3, 3 };
    /// <summary>
    /// Number of entries in currentComponentData as set by LoadLevel or SetRandomLevel; SaveLevel
    /// writes exactly this many.
    /// </summary>
    private static int currentComponentCount = 0;
	static List<ComponentData> currentComponentData = null;
    /// <summary>
    /// Number of cable types; every type read from XML is reduced modulo this value, so types stay
    /// in 0 to 5.
    /// </summary>
    private static int TYPES = 6;
    private static int[] shuffledTypes = new int[TYPES];
    /// <summary>
    /// Index of the last entry added, not a count: ReadXML increments it before each Add, so it
    /// starts at -1 and ends at the list size minus one.
    /// </summary>
    private static int countComponents = -1;
    /// <summary>
    /// Layout cursor shared with UpdateRows: countRows is the row of the most recent entry and
    /// countColumns the width already used in that row, with single entries counting 0.5.
    /// </summary>
    private static int countRows = 0;
    private static float countColumns = 0f;
    /// <summary>
    /// Numbers of main inputs and main outputs found in the template read most recently; ReadXML
    /// resets both when it starts.
    /// </summary>
    private static int moduleInputCount;
    private static int moduleOutputCount;
    /// <summary>
    /// Main-input types of the first template read, used to build the start component.
    /// </summary>
    private static int[] moduleInputs = new int[4];
    /// <summary>
    /// Main-output types of the last template read, used for the end component and for chaining.
    /// </summary>
    private static int[] moduleOutputs = new int[4];
    /// <summary>
    /// After any element, ReadXML points this at the same array as moduleOutputs, so it is an
    /// alias, not a saved copy. A further template's main inputs read whatever that array holds at
    /// that moment, which is the previous template's outputs until this template's main out
    /// elements overwrite them.
    /// </summary>
    private static int[] lastModuleOutputs = new int[4];
    static ComponentData currentStartComponentData;
    static ComponentData currentEndComponentData;
    /// <summary>
    /// Suggested cable count for a generated level: the sum of every cables attribute, less the
    /// main outputs of each template that a further template connects to. Example: a first template
    /// with cables 5 and two main outputs, followed by one with cables 4, gives 5 - 2 + 4 = 7.
    /// </summary>
    private static int countCableRecommendation = 0;

    /// <summary>
    /// Resets the layout counters, then either parses the stored file or assembles a random level.
    /// It returns the number of entries, and index-based accessors must stay below that number.
    /// </summary>
    public static int LoadLevel(int index)
    {
        countComponents = -1;
        countRows = 0;
        countColumns = 0f;
        //Load level or create new one
        string path = "Levels/level" + index;
        currentComponentData = new List<ComponentData>();

        TextAsset xmlText = Resources.Load(path) as TextAsset;
        // Index 999 always takes the random branch, even if a file with that name exists.
        if (xmlText != null && index != 999)
        {
            Debug.Log("Reading " + path);
            ReadXML(xmlText, currentComponentData, false, 0);

        }
        else
        {
            Debug.Log("File not found. Creating random.");
            countCableRecommendation = 0;
            //get template for level chunk with 2 inputs:
            if (Random.value > 0.8f)
            {
                // About one time in five the level opens with a template_1_2 file numbered 1 to 6,
                // otherwise with a template_2_2 file numbered 1 to 10; integer Random.Range
                // excludes its upper bound.
                ReadTemplate(1, 2, Random.Range(1, 7), false, 0);
            }
            else
            {
                ReadTemplate(2, 2, Random.Range(1, 11), false, 0);
            }
            // Built from the main-input count and types recorded by the first template, before any
            // later ReadTemplate call resets moduleInputCount.
            currentStartComponentData = new ComponentData(0, moduleInputCount, moduleInputs, false, false, false);
            // The offset is 2 or 3 and shifts every type of the chained templates: type 5 with
            // offset 3 becomes (5 + 3) % 6 = 2, and a hardwiredto of 4 becomes 4 + 30 = 34.
            int moduleInputOffset = Random.Range(2, 4);
            if (Random.value > 0.3f)
            {
                // With about 70 % chance a middle template numbered 90 to 97 is inserted; the
                // final template's offset then grows by 2.
                ReadTemplate(2, 2, Random.Range(90, 98), true, moduleInputOffset);
                moduleInputOffset += 2;
            }
            ReadTemplate(2, 2, Random.Range(1, 11), true, moduleInputOffset);
            // Built from the main outputs of the last template read, so it has to follow the final
            // ReadTemplate call.
            currentEndComponentData = new ComponentData(moduleOutputCount, 0, moduleOutputs, false, false, false);

            //shuffle
            ShuffleComponentsWithinRow();
            // The row move flags the moved entries as positionSwitched, and ShuffleComponent later
            // refuses to swap flagged entries.
            ShuffleRows();
            // Also remaps the start and end components, so it has to run after both are built.
            ShuffleTypes();
            ShuffleFirstInput();
            ShuffleLastOutput();
            Debug.Log("Recommended cables " + countCableRecommendation);
        }

        // Also stores the count for SaveLevel: a file with four entries leaves countComponents at
        // 3 and returns 4.
        return currentComponentCount = countComponents + 1;
    }

    /// <summary>
    /// Loads Templates/template_{inputs}_{outputs}_{index} and parses it into the shared list; for
    /// example, (2, 2, 5) reads template_2_2_5. The resource is passed straight to ReadXML, which
    /// reads its text.
    /// </summary>
    private static void ReadTemplate(int numInputs, int numOutputs, int templateIndex, bool loadingFurtherTemplates, int offset)
    {
        string path = "Templates/template_" + numInputs + "_" + numOutputs + "_" + templateIndex;
        Debug.Log("------- Reading template " + path);
        TextAsset xmlText = Resources.Load(path) as TextAsset;
        ReadXML(xmlText, currentComponentData, loadingFurtherTemplates, offset);
        
    }

    /// <summary>
    /// For each row, finds the index of its last entry and its entry count, treats the row's
    /// entries as one contiguous span, and makes five random swaps inside it; a swap may pick the
    /// same index twice and change nothing. Example: a row at indices 3, 4 and 5 gives rowEndIndex
    /// 6 and the span 3 to 5.
    /// </summary>
    private static void ShuffleComponentsWithinRow()
    {
        for (int j = 0; j < countRows + 1; j++)
        {
            int rowEndIndex = 0;
            int countComponentsInRow = 0;
            //find last component of the row
            for (int i = 0; i < currentComponentData.Count; i++)
            {
                if (currentComponentData[i].row == j)
                {
                    countComponentsInRow++;
                    rowEndIndex = i;
                }
            }
            // Turns the last index into the exclusive upper bound that Random.Range expects.
            rowEndIndex++;
            //shuffle
            for (int k = 0; k < 5; k++)
            {
                int randomIndex1 = Random.Range(rowEndIndex - countComponentsInRow, rowEndIndex);
                int randomIndex2 = Random.Range(rowEndIndex - countComponentsInRow, rowEndIndex);
                ComponentData temp = currentComponentData[randomIndex1];
                currentComponentData[randomIndex1] = currentComponentData[randomIndex2];
                currentComponentData[randomIndex2] = temp;

            }
        }
    }

    /// <summary>
    /// Picks a random row and a neighbouring row, then moves every entry of the first row to the
    /// position of the second. The row field of moved entries is left unchanged.
    /// </summary>
    private static void ShuffleRows()
    {
        List<ComponentData> componentsToMove = new List<ComponentData>();
        int rowToMove = Random.Range(0, countRows + 1);
        int rowToGoTo = rowToMove;
        // Repeats the draw until the target row differs by exactly one.
        while (rowToMove == rowToGoTo || Mathf.Abs(rowToGoTo - rowToMove) > 1)
        {
            rowToGoTo = Random.Range(0, countRows + 1);
        }

        for (int i = 0; i < currentComponentData.Count; i++)
        {
            if (currentComponentData[i].row == rowToMove)
            {
                // Entries of both rows are flagged, so the later input and output shuffles leave
                // them alone.
                currentComponentData[i].positionSwitched = true;
                componentsToMove.Add(currentComponentData[i]);
            }

        }

        int firstComponentInRowIndex = -1;
        for (int i = 0; i < currentComponentData.Count; i++)
        {
            if (currentComponentData[i].row == rowToGoTo)
            {
                currentComponentData[i].positionSwitched = true;
                if (firstComponentInRowIndex == -1) firstComponentInRowIndex = i;
            }
        }
        Debug.Log("Shuffle row: " + rowToMove + " to " + rowToGoTo);
        foreach (ComponentData comp in componentsToMove)
        {
            currentComponentData.Remove(comp);
            // The index comes from the target row's first position, found before any removal.
            // Moving toward a later row subtracts one because the removal shifts later entries
            // left. Every moved entry is inserted at this same index.
            int index = rowToMove < rowToGoTo ? firstComponentInRowIndex - 1 : firstComponentInRowIndex;
            currentComponentData.Insert(index, comp);
        }
    }


    /// <summary>
    /// Scans backward from the last entry and hands the first module-output entry found to
    /// ShuffleComponent, allowing a partner up to two rows away; index 0 is never examined.
    /// </summary>
    private static void ShuffleLastOutput()
    {
        bool switchedOK = false;

        for (int i = countComponents; i > 0 && !switchedOK; i--)
        {
            if (currentComponentData[i].isModuleOutput)
            {
                ShuffleComponent(i, 2);
                Debug.Log("Shuffle output: " + i);
                switchedOK = true;
            }
        }
    }


    /// <summary>
    /// Scans forward for the first module-input entry and shuffles it the same way; the loop stops
    /// before the last entry.
    /// </summary>
    private static void ShuffleFirstInput()
    {
        bool switchedOK = false;

        for (int i = 0; i < countComponents && !switchedOK; i++)
        {
            if (currentComponentData[i].isModuleInput)
            {
                ShuffleComponent(i, 2);
                switchedOK = true;
            }
        }
    }


    /// <summary>
    /// Tries up to 200 random partners one to five places earlier. It swaps with the first that has
    /// the same single flag, lies within maxRowDistance rows, is not already flagged, and is not a
    /// module input or output. Both swapped entries are then flagged. If no partner qualifies, the
    /// list stays as it was.
    /// </summary>
    private static void ShuffleComponent(int index, int maxRowDistance)
    {
        bool switchedOK = false;
        for (int tryCount = 0; tryCount < 200 && !switchedOK; tryCount++)
        {
            int randomIndex = index - Random.Range(1, 6);
            // Clamped at 0: for index 3 a roll of 5 gives 0, and for index 0 the candidate is
            // always the entry itself, so no swap happens.
            randomIndex = Mathf.Max(randomIndex, 0);
            if (randomIndex != index && currentComponentData[index].single == currentComponentData[randomIndex].single)
            {
                if (Mathf.Abs(currentComponentData[index].row - currentComponentData[randomIndex].row) <= maxRowDistance)
                {
                    if (!currentComponentData[randomIndex].positionSwitched)
                    {
                        if (!currentComponentData[randomIndex].isModuleInput && !currentComponentData[randomIndex].isModuleOutput)
                        {
                            ComponentData temp = currentComponentData[index];
                            currentComponentData[index] = currentComponentData[randomIndex];
                            // After the assignment this slot holds the former partner, so both
                            // swapped entries end up flagged.
                            currentComponentData[index].positionSwitched = true;
                            currentComponentData[randomIndex] = temp;
                            temp.positionSwitched = true;
                            switchedOK = true;
                        }
                        else
                        {
                            //cant swich with module input/output
                        }
                    }
                    else
                    {
                        //prevent components switching back and forth
                    }
                }
                else
                {
                    //no switching across too much rows;
                }
            }
            else
            {
                //input max must be same:
            }
        }


    }


    /// <summary>
    /// Builds a permutation of the six types and applies it to every entry and to the start and end
    /// components through ComponentData.ShuffleTypes.
    /// </summary>
    private static void ShuffleTypes()
    {
        bool[] typeUsed = new bool[TYPES];
        shuffledTypes = new int[TYPES];
        for (int i = 0; i < TYPES; i++)
        {
            typeUsed[i] = false;
            shuffledTypes[i] = i;
        }
        bool switched = false;

        int randomType = 0;
        for (int i = 0; i < TYPES; i++)
        {
            // Slot 3 is never drawn; it receives a copy of slot 2's value.
            if (i != 3)
            {
                bool ok = false;
                while (!ok)
                {
                    randomType = Random.Range(0, TYPES);
                    if (!typeUsed[randomType])
                    {
                        shuffledTypes[i] = randomType;
                        typeUsed[randomType] = true;
                        ok = true;
                        // Types 2 and 3 count as one group, so drawing either uses up both. With
                        // slot 3 skipped, the five other slots take the five groups 0, 1, 2-or-3,
                        // 4 and 5, so the retry loop always finds an unused value.
                        if (randomType == 2 || randomType == 3)
                        {
                            typeUsed[2] = true;
                            typeUsed[3] = true;
                        }
                        // Example: if slot 2 draws 5, slot 3 also maps to 5.
                        if (i==2) //gate2or output 1 copied to outpu1
                        {
                            shuffledTypes[3] = randomType;
                        }
                    }
                }
            }

        }

        // Covers entries 0 through countComponents, so that counter must match the list size.
        for (int i = 0; i < countComponents + 1; i++)
        {
            currentComponentData[i].ShuffleTypes(shuffledTypes);
        }
        currentStartComponentData.ShuffleTypes(shuffledTypes);
        currentEndComponentData.ShuffleTypes(shuffledTypes);
    }

    /// <summary>
    /// Streams the XML once and tracks which start, end or layout element the following in and out
    /// elements belong to. inCount plus outCount gives the next slot in that element's single types
    /// array, so ins and outs fill it in document order. Every type is shifted by offset modulo
    /// TYPES.
    /// </summary>
    public static void ReadXML(TextAsset xmlText, List<ComponentData> dataTarget, bool loadingFurtherTemplates, int offset)
    {
        // moduleOutputCount still holds the previous template's main outputs here, so it is
        // subtracted before the reset below.
        if (loadingFurtherTemplates)
        {
            countCableRecommendation -= moduleOutputCount;
        }
        moduleInputCount = 0;
        moduleOutputCount = 0;
        int inCount = 0;
        int outCount = 0;
        bool startComponent = false;
        bool endComponent = false;
        XmlTextReader reader = new XmlTextReader(new StringReader(xmlText.text));
        reader.XmlResolver = null;
        while (reader.Read())
        {
            int cables = -1;
            // Only a level node with a numeric cables attribute adds to the total; a missing
            // attribute adds nothing.
            if (reader.Name == "level" && int.TryParse(reader.GetAttribute("cables"), out cables))
            {
                countCableRecommendation += cables;
            }
            if (reader.NodeType == XmlNodeType.Element)
            {
                //start and end components:
                if (reader.Name == "start")
                {
                    outCount = 0;
                    startComponent = true;
                    // A chained template keeps the existing start component, so its start outs
                    // overwrite that object's types instead of replacing it.
                    if (!loadingFurtherTemplates) currentStartComponentData = new ComponentData();
                }
                else if (reader.Name == "end")
                {
                    inCount = 0;
                    endComponent = true;
                    currentEndComponentData = new ComponentData();
                }
                //normal components:
                if (reader.Name == "component")
                {
                    // Each layout element first advances countComponents, so the following in and
                    // out elements index the entry just added. It also clears the start and end
                    // flags so those elements attach to this entry.
                    countComponents++;
                    inCount = 0;
                    outCount = 0;
                    startComponent = false;
                    endComponent = false;
                    bool single = reader.GetAttribute("single") == "True";
                    bool centered = reader.GetAttribute("centered") == "True";
                    string rotationValue = reader.GetAttribute("rotation");
                    // The row is computed before the entry is created, so an entry that overflows
                    // the current row is placed in the new one.
                    UpdateRows(single, ref countColumns, ref countRows);
                    dataTarget.Add(new ComponentData(single, false, centered, false, false, countRows));
                    if (rotationValue == "90")
                    {
                        // Only the exact strings 90 and 270 set a rotation. This writes through
                        // currentComponentData rather than dataTarget, so it relies on both naming
                        // the same list, as in every call here.
                        currentComponentData[countComponents].zRotation = 90;
                    }
                    if (rotationValue == "270")
                    {
                        currentComponentData[countComponents].zRotation = 270;
                    }
                }
                else if (reader.Name == "empty")
                {
                    countComponents++;
                    inCount = 0;
                    outCount = 0;
                    startComponent = false;
                    endComponent = false;
                    bool single = reader.GetAttribute("single") == "True";
                    UpdateRows(single, ref countColumns, ref countRows);
                    dataTarget.Add(new ComponentData(single, true, false, false, false, countRows));
                }
                else if (reader.Name == "blank")
                {
                    countComponents++;
                    inCount = 0;
                    outCount = 0;
                    startComponent = false;
                    endComponent = false;
                    bool single = reader.GetAttribute("single") == "True";
                    bool centered = reader.GetAttribute("centered") == "True";
                    UpdateRows(single, ref countColumns, ref countRows);
                    dataTarget.Add(new ComponentData(single, false, centered, true, false, countRows));
                }
                else if (reader.Name == "switcher")
                {
                    countComponents++;
                    inCount = 0;
                    outCount = 0;
                    startComponent = false;
                    endComponent = false;
                    // Switchers are always full width, whatever the file says.
                    bool single = false;
                    UpdateRows(single, ref countColumns, ref countRows);
                    dataTarget.Add(new ComponentData(single, false, false, false, true, countRows));
                }
                else if (reader.Name == "in")
                {
                    bool main = reader.GetAttribute("main") == "True";
                    int myHardwiredTo = -1;
                    // Without the attribute the slot stays -1; an unparsable value becomes 0,
                    // because TryParse writes 0 on failure.
                    if (reader.GetAttribute("hardwiredto") != null)
                    {
                        int.TryParse(reader.GetAttribute("hardwiredto"), out myHardwiredTo);
                    }
                    int type = 0;
                    // Element text that is not a number gives type 0 before the offset is applied.
                    int.TryParse(reader.ReadString(), out type);
                    type = (type + offset) % TYPES;
                    if (endComponent)
                    {
                        currentEndComponentData.types[inCount] = type;
                        inCount++;
                        currentEndComponentData.inputCount = inCount;
                    }
                    else
                    {
                        dataTarget[countComponents].types[inCount + outCount] = type;
                        // Only positive targets are shifted, by ten per offset step: with offset
                        // 2, hardwiredto 3 becomes 23, while 0 and -1 stay as they are.
                        if (myHardwiredTo > 0) myHardwiredTo += offset * 10;
                        dataTarget[countComponents].hardwiredTo[inCount + outCount] = myHardwiredTo;
                        inCount++;
                        dataTarget[countComponents].inputCount = inCount;
                    }
                    if (main)
                    {
                        if (loadingFurtherTemplates)
                        {
                            // In a chained template, a main input replaces the type just stored
                            // with the matching main output of the previous template, so the
                            // offset does not apply to it.
                            dataTarget[countComponents].types[inCount - 1 + outCount] = lastModuleOutputs[moduleInputCount++];
                        }
                        else
                        {
                            // In the first template, main-input types are collected for the start
                            // component.
                            moduleInputs[moduleInputCount++] = type;
                        }
                        dataTarget[countComponents].isModuleInput = true;
                    }
                }
                else if (reader.Name == "out")
                {
                    bool main = reader.GetAttribute("main") == "True";
                    int myHardwiredTo = -1;
                    if (reader.GetAttribute("hardwiredto") != null)
                    {
                        int.TryParse(reader.GetAttribute("hardwiredto"), out myHardwiredTo);
                    }
                    int type = 0;
                    int.TryParse(reader.ReadString(), out type);
                    type = (type + offset) % TYPES;
                    if (startComponent)
                    {
                        currentStartComponentData.types[outCount] = type;
                        outCount++;
                        currentStartComponentData.outputCount = outCount;
                    }
                    else
                    {
                        dataTarget[countComponents].types[inCount + outCount] = type;
                        if (myHardwiredTo > 0) myHardwiredTo += offset * 10;
                        dataTarget[countComponents].hardwiredTo[inCount + outCount] = myHardwiredTo;
                        outCount++;
                        dataTarget[countComponents].outputCount = outCount;
                    }
                    if (main)
                    {
                        // Main outputs are recorded for the end component and for the next
                        // template's main inputs.
                        moduleOutputs[moduleOutputCount++] = type;
                        dataTarget[countComponents].isModuleOutput = true;
                    }
                }
                lastModuleOutputs = moduleOutputs;
            }

        }

        reader.Close();
    }

    /// <summary>
    /// Adds 0.5 for a single entry or 1 otherwise, and wraps to a new row when the total passes 2.
    /// Example: two full entries reach 2 and stay in row 0; a following single reaches 2.5, so the
    /// row becomes 1 and 0.5 carries over.
    /// </summary>
    private static void UpdateRows(bool single, ref float countColumns, ref int countRows)
    {
        countColumns = single ? countColumns + 0.5f : countColumns + 1f;

        if (countColumns > 2)
        {
            countColumns = countColumns - 2;
            countRows++;
        }
    }
    /// <summary>
    /// Writes the current state to Resources/Levels/level{n}.xml under Application.dataPath, which
    /// is the resource path LoadLevel reads. Booleans are concatenated as True or False, matching
    /// the == "True" tests in ReadXML. The hardwiredto, main and cables data are not written, and
    /// empty and blank entries keep only their single attribute.
    /// </summary>
    public static void SaveLevel(int level)
    {
        XmlWriterSettings settings = new XmlWriterSettings();
        settings.Indent = true;
        settings.IndentChars = "  ";
        settings.NewLineChars = "\r\n";
        settings.NewLineHandling = NewLineHandling.Replace;
        Debug.Log("Save level at " + Application.dataPath);
        XmlWriter writer = XmlWriter.Create(Application.dataPath + "/Resources/Levels/level" + level + ".xml", settings);
        writer.WriteStartDocument();
        writer.WriteStartElement("level");
        //start:
        writer.WriteStartElement("start");
        for (int i = 0; i < currentStartComponentData.outputCount; i++)
        {
            writer.WriteElementString("out", "" + currentStartComponentData.types[i]);
        }
        writer.WriteEndElement();
        //data:
        for (int i = 0; i < currentComponentCount; i++)
        {
            if (currentComponentData[i].empty)
            {
                writer.WriteStartElement("empty");
                writer.WriteAttributeString("single", "" + currentComponentData[i].single);
                writer.WriteEndElement();
            }
            else if (currentComponentData[i].blank)
            {
                writer.WriteStartElement("blank");
                writer.WriteAttributeString("single", "" + currentComponentData[i].single);
                writer.WriteEndElement();
            }
            else if (!currentComponentData[i].empty)
            {
                if (currentComponentData[i].switcher)
                {
                    writer.WriteStartElement("switcher");
                }
                else
                {
                    writer.WriteStartElement("component");
                }
                writer.WriteAttributeString("single", "" + currentComponentData[i].single);
                if (currentComponentData[i].zRotation != 0f)
                {
                    writer.WriteAttributeString("rotation", "" + currentComponentData[i].zRotation);
                }
                if (currentComponentData[i].centered)
                {
                    writer.WriteAttributeString("centered", "True");
                }
                // Ins and then outs are written from one running index, mirroring how ReadXML
                // fills the shared types array.
                int index = 0;
                for (int k = 0; k < currentComponentData[i].inputCount; k++)
                {
                    writer.WriteElementString("in", "" + currentComponentData[i].types[index++]);
                }
                for (int k = 0; k < currentComponentData[i].outputCount; k++)
                {
                    writer.WriteElementString("out", "" + currentComponentData[i].types[index++]);
                }
                writer.WriteEndElement();
            }
        }
        writer.WriteStartElement("end");
        for (int i = 0; i < currentEndComponentData.inputCount; i++)
        {
            writer.WriteElementString("in", "" + currentEndComponentData.types[i]);
        }
        writer.WriteEndElement();
        writer.WriteEndElement();
        writer.Close();
        Debug.Log("Level saved");
    }

    public static int GetComponentNum()
    {
        return 0;
    }
    public static int GetCurrentRowAt(int index)
    {
        return currentComponentData[index].row;
    }

    public static bool GetCurrentSingleAt(int index)
    {
        return currentComponentData[index].single;
    }

    public static int GetCurrentInputCountAt(int index)
    {
        return currentComponentData[index].inputCount;
    }
    public static int GetCurrentOutputCountAt(int index)
    {
        return currentComponentData[index].outputCount;
    }

    public static int[] GetCurrentHardWiredTo(int index)
    {
        return currentComponentData[index].hardwiredTo;
    }

    public static bool GetCurrentCenteredAt(int index)
    {
        return currentComponentData[index].centered;
    }

    public static bool GetCurrentComponentIsEmpty(int index)
    {
        return currentComponentData[index].empty;
    }

    public static bool GetCurrentComponentIsBlank(int index)
    {
        return currentComponentData[index].blank;
    }

    public static bool GetCurrentComponentIsSwitcher(int index)
    {
        return currentComponentData[index].switcher;
    }

    /// <summary>
    /// These accessors return the stored arrays themselves, so a caller that changes them changes
    /// the current level.
    /// </summary>
    public static int[] GetCurrentComponentTypes(int index)
    {
        return currentComponentData[index].types;
    }

    public static float GetCurrentComponentRotation(int index)
    {
        return currentComponentData[index].zRotation;
    }

    public static int[] GetCurrentStartComponentTypes()
    {
        return currentStartComponentData.types;
    }
    public static int GetCurrentStartComponentOutputCount()
    {
        return currentStartComponentData.outputCount;
    }

    /// <summary>
    /// Returns a new array of four -1 values on every call; the index is ignored.
    /// </summary>
    public static int[] GetCurrentStartHardwiredTo(int index)
    {
        return new int[] { -1, -1, -1, -1 };
    }

    public static int[] GetCurrentEndComponentTypes()
    {
        return currentEndComponentData.types;
    }
    public static int GetCurrentEndComponentInputCount()
    {
        return currentEndComponentData.inputCount;
    }


    /// <summary>
    /// Fills five rows of entries that all use standardType, adds a start component with two
    /// outputs and an end component with two inputs, and returns the entry count. It sets neither
    /// countComponents nor the entries' row values.
    /// </summary>
    public static int SetRandomLevel(int level, int standardType)
    {
        Debug.Log("Create random level.");
        // This local width counter hides the static countRows.
        float countRows = 0;
        int rowNum = 5;
        currentComponentCount = 0;
        currentComponentData = new List<ComponentData>();
        for (int i = 0; i < rowNum; )
        {
            currentComponentData.Add(new ComponentData());
            // remainder is 0.5 when a half-width entry stands alone; the next entry is then forced
            // single and cannot be a switcher, so every row ends at a width of exactly 2.
            float remainder = countRows - Mathf.Floor(countRows);
            currentComponentData[currentComponentCount].switcher = Random.value < 0.2f && remainder == 0;
            currentComponentData[currentComponentCount].single = !currentComponentData[currentComponentCount].switcher && (Random.value > 0.3f || remainder != 0);

            int inputCount = 1;
            int outputCount = 1;
            // Switchers are never empty or blank; other entries are empty about 10 % and blank
            // about 30 % of the time, and both flags can be set together.
            currentComponentData[currentComponentCount].empty = !(Random.value > 0.1f || currentComponentData[currentComponentCount].switcher);
            currentComponentData[currentComponentCount].blank = !(Random.value > 0.3f || currentComponentData[currentComponentCount].switcher);

            if (currentComponentData[currentComponentCount].empty || currentComponentData[currentComponentCount].blank)
            {
                inputCount = 0;
                outputCount = 0;
            }
            else
            {
                if (currentComponentData[currentComponentCount].single)
                {
                    //inputCount and outputCount are set
                }
                else if (currentComponentData[currentComponentCount].switcher)
                {
                    inputCount = 1;
                    outputCount = 1;
                }
                else
                {
                    // Full-width entries get one or two inputs and one or two outputs.
                    inputCount = Random.Range(1, 3);
                    outputCount = Random.Range(1, 3);
                }
            }

            currentComponentData[currentComponentCount].inputCount = inputCount;
            currentComponentData[currentComponentCount].outputCount = outputCount;
            if (Random.value < 0 && !currentComponentData[currentComponentCount].single)
            {
                currentComponentData[currentComponentCount].zRotation = Random.value > 0.5f ? 270 : 90;
            }
            for (int j = 0; j < inputCount + outputCount; j++)
            {
                currentComponentData[currentComponentCount].types[j] = standardType;
            }

            countRows = currentComponentData[currentComponentCount].single ? countRows + 0.5f : countRows + 1;

            // Example: full then full reaches 2, and single, single, full also reaches 2; either
            // passes 1.5 and completes one of the five rows.
            if (countRows > 1.5f)
            {
                countRows = 0;
                i++;
            }

            currentComponentCount++;
        }

        currentStartComponentData = new ComponentData();
        currentStartComponentData.outputCount = 2;
        currentStartComponentData.types = new int[] { standardType, standardType, standardType, standardType };
        currentEndComponentData = new ComponentData();
        currentEndComponentData.inputCount = 2;
        currentEndComponentData.types = new int[] { standardType, standardType };

        // The generated level is saved to disk only in the macOS editor.
        if (Application.platform == RuntimePlatform.OSXEditor)
            SaveLevel(level);

        return currentComponentCount;
    }
}
